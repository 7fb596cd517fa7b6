/*
 * Checks that FIFOBuffer returns bytes in write order and that partial reads return fewer bytes
 * when fewer are stored. It also checks reuse after emptying, clear, and seeding from an array
 * range. Renewal of a large internal buffer is observed through age.
 */
using System;
using Xunit;

namespace TitanUtil
{

public class FIFOBufferTests {

	[Fact]
	public void bytes_come_out_in_the_order_written() {
		var fifo = new FIFOBuffer();
		var buf = new byte[8];
		fifo.write(new byte[] { 1, 2, 3 }, 0, 3);
		// Offset 1 with count 2 adds only 4 and 5.
		fifo.write(new byte[] { 0, 4, 5, 0 }, 1, 2);
		Assert.Equal(5, fifo.length);
		Assert.Equal(2, fifo.read(buf, 0, 2));
		Assert.Equal(3, fifo.length);
		fifo.write(new byte[] { 6 }, 0, 1);
		// Six bytes are asked for but four remain, so 3, 4, 5 and 6 land in buf[2..5] and the last
		// two stay 0.
		Assert.Equal(4, fifo.read(buf, 2, 6));
		Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }, buf);
		Assert.Equal(0, fifo.length);

		// emptied by reading, it takes writes again from the start
		fifo.write(new byte[] { 7, 8 }, 0, 2);
		Assert.Equal(2, fifo.read(buf, 0, 8));
		Assert.Equal(7, buf[0]);

		fifo.write(buf, 0, 3);
		fifo.clear();
		Assert.Equal(0, fifo.length);
		Assert.Equal(0, fifo.read(buf, 0, 8));
	}

	[Fact]
	public void starts_with_the_given_bytes() {
		var fifo = new FIFOBuffer(new byte[] { 0, 1, 2, 3 }, 1, 2);
		var buf = new byte[4];
		Assert.Equal(2, fifo.length);
		Assert.Equal(2, fifo.read(buf, 0, 4));
		Assert.Equal(new byte[] { 1, 2, 0, 0 }, buf);
	}

	[Fact]
	public void renews_a_large_buffer_read_down_and_keeps_the_rest() {
		// Writing more than RenewAllocationThreshold and reading down to RenewDataLengthThreshold
		// bytes renews the buffer once (age 1), and the remaining bytes must survive intact.
		int size = FIFOBuffer.RenewAllocationThreshold + 100;
		int rest = FIFOBuffer.RenewDataLengthThreshold;
		var data = new byte[size];
		for (int i = 0; i < size; i++)
			data[i] = (byte)(i % 251);
		var got = new byte[size];

		var fifo = new FIFOBuffer();
		fifo.write(data, 0, size);
		Assert.Equal(size - rest, fifo.read(got, 0, size - rest));
		Assert.Equal(1, fifo.age);
		Assert.Equal(rest, fifo.length);
		Assert.Equal(rest, fifo.read(got, size - rest, rest));
		Assert.Equal(data, got);

		// read empty at once, a large buffer renews too
		fifo.write(data, 0, size);
		Assert.Equal(size, fifo.read(got, 0, size));
		// Reading a large buffer empty in one call counts as a second renewal.
		Assert.Equal(2, fifo.age);
		Assert.Equal(0, fifo.length);
	}

} // class FIFOBufferTests

} // namespace TitanUtil
