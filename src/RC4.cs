/*
 * Implements the RC4 stream cipher, with the constructor as key scheduling and crypt as the
 * keystream XOR. Encrypting and decrypting are the same call, but x, y and the state advance with
 * every byte, so both sides must process the stream in the same order.
 */
using System;

namespace TitanUtil
{

public class RC4 {

	byte x;
	byte y;
	byte[] state = new byte[256];

	public RC4(byte[] key) {
		byte[] s = this.state;
		byte index_j = 0;

		for (int i = 0; i < 256; i++)
			s[i] = (byte)i;

		for (int i = 0; i < 256; i++) {
			// Byte arithmetic wraps mod 256, and an empty key makes i % key.Length throw
			// DivideByZeroException.
			index_j += (byte)(s[i] + key[i % key.Length]);
			swap(ref s[i], ref s[index_j]);
		}
	}

	public void crypt(byte[] buf, int offset, int size) {
		if (buf == null)
			throw new ArgumentNullException("buf is null");
		if (offset < 0 || size < 0)
			throw new ArgumentOutOfRangeException
				("offset or size is negative");
		// With buf.Length 10 and offset 8, a size of 3 is rejected because 8 + 3 > 10.
		if (offset + size > buf.Length)
			throw new ArgumentException
				("offset subtracted from the buf length is less than size");

		byte[] s = this.state;
		byte index_i = this.x;
		byte index_j = this.y;

		for (int i = offset; i < offset + size; i++) {
			// ++index_i wraps from 255 to 0, which keeps the state index in range.
			index_j += s[++index_i];
			swap(ref s[index_i], ref s[index_j]);
			buf[i] ^= s[(s[index_i] + s[index_j]) & 0xff];
		}

		// Saved so that the next call continues the keystream instead of restarting it.
		x = index_i;
		y = index_j;
	}

	static void swap(ref byte a, ref byte b) {
		byte c = a;
		a = b;
		b = c;
	}

} // class RC4

} // namespace TitanUtil
