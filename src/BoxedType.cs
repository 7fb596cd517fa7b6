/*
 * Keeps a numeric value only as its text form, each character XORed with a one-byte random key.
 * The Value setter serializes and encodes, and the getter decodes and parses. For example, with
 * key 0x01 the value 12 becomes "12", whose bytes 0x31 0x32 are stored as 0x30 0x33.
 */
using System;

namespace TitanUtil
{

public class BoxedType<T> where T : struct, IConvertible, IFormattable {

	static System.Text.Encoding BinaryEnc = System.Text.Encoding.ASCII;

	byte[] binary;
	byte key = 0xe5;

	public BoxedType(T init_value) {
		// Each instance draws its own key, so equal values give different stored bytes.
		this.key = genkey();
		this.Value = init_value;
	}

	static byte genkey() {
		var buf = new byte[1];
		using (var rand = new System.Security.Cryptography.RNGCryptoServiceProvider())
			rand.GetBytes(buf);
		return buf[0];
	}

	static string serialize(T v) {
		switch (v.GetTypeCode()) {
		case TypeCode.Single:
		case TypeCode.Double:
			// The "r" round-trip format keeps float and double exact on the parse back, where the
			// default text could lose digits.
			return v.ToString("r", null);
		default:
			return v.ToString();
		}
	}

	/// <summary>
	/// XOR with the same key undoes itself, so this one method both encodes and decodes.
	/// </summary>
	static byte[] crypt(byte[] input, byte key) {
		var out_buf = new byte[input.Length];
		for (int i = 0; i < input.Length; i++) {
			out_buf[i] = (byte)(input[i] ^ key);
		}
		return out_buf;
	}

	public T Value {
		get {
			var bin = BoxedType<T>.crypt(this.binary, this.key);
			string s = BinaryEnc.GetString(bin);
			return (T)System.Convert.ChangeType(s, typeof(T));
		}
		set {
			string s = serialize(value);
			var serialized = BinaryEnc.GetBytes(s);
			this.binary = crypt(serialized, this.key);
		}
	}

	public override string ToString() {
		// Shows the stored bytes as hex, e.g. "30-33", never the value itself.
		return System.BitConverter.ToString(this.binary);
	}
} // class BoxedType

} // namespace TitanUtil
