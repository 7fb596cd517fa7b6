#define LOG_DEBUG

using System.IO;
using UnityEngine;

namespace TitanUtil
{
public class FIFOBuffer {

	public static int DefaultSize = 8192;
	public static int RenewReadThreshold = 64;
	public static int RenewDataLengthThreshold = 256;
	public static int RenewAllocationThreshold = 65536;

	MemoryStream mem;
	int head_pos = 0;

	int renew_count = 0;

#region public properties

	public int length {
		get {
			return (int)this.mem.Length - this.head_pos;
		}
		private set { }
	}

	public int age {
		get {
			return this.renew_count;
		}
		private set { }
	}

#endregion

#region constructor

	public FIFOBuffer() {
		this.mem = new_buf();
	}

	public FIFOBuffer(byte[] buf, int offset, int size) {
		this.mem = new_buf(buf, offset, size);
	}

#endregion

#region private methods

	static MemoryStream new_buf() {
		return new MemoryStream(DefaultSize);
	}

	static MemoryStream new_buf(byte[] buf, int offset, int size) {
		var m = new MemoryStream(DefaultSize);
		m.Write(buf, offset, size);
		m.Position = 0;
		return m;
	}

	void renew() {
#if LOG_DEBUG
		Log.Debug("buffer renew, len/alloc/age: {0}/{1}/{2}",
		          this.length, this.mem.Capacity, this.age + 1);
#endif
		MemoryStream mem_new =
			this.length == 0 ?
			new_buf() :
			new_buf(this.mem.GetBuffer(), this.head_pos, this.length);
		this.mem.Close();
		this.mem = mem_new;
		this.head_pos = 0;
		this.renew_count += 1;
	}

#endregion

#region public methods

	public int read(byte[] buf, int offset, int size) {
		int read_size = this.mem.Read(buf, offset, size);
		this.head_pos += read_size;

		if (this.length == 0) {
			if (this.mem.Capacity >= RenewAllocationThreshold)
				this.renew();
			else {
				this.mem.SetLength(0);
				this.head_pos = 0;
			}
		} else if (read_size > RenewReadThreshold &&
		           this.length <= RenewDataLengthThreshold &&
		           this.mem.Capacity >= RenewAllocationThreshold)
			this.renew();
			
		return read_size;
	}

	public void write(byte[] buf, int offset, int size) {
		this.mem.Position = this.mem.Length;
		this.mem.Write(buf, offset, size);
		this.mem.Position = this.head_pos;
	}

	public void clear() {
		this.mem.Close();
		this.mem = new_buf();
		this.head_pos = 0;
		this.renew_count += 1;
	}

#endregion

} // class FIFOBuffer

} // namespace TitanUtil
