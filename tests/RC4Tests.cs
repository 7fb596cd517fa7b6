/*
 * Checks RC4 against a fixed key, plaintext and ciphertext. A fresh instance with the same key
 * must restore the plaintext, and the keystream must carry across calls on one instance. crypt
 * must reject null and bad ranges.
 */
using System;
using System.Text;
using Xunit;

namespace TitanUtil
{

public class RC4Tests {

	static readonly byte[] Key = Encoding.ASCII.GetBytes("Key");
	static readonly byte[] Cipher =
		{ 0xBB, 0xF3, 0x16, 0xE8, 0xD9, 0x40, 0xAF, 0x0A, 0xD3 };

	[Fact]
	public void encrypts_the_known_vector_and_decrypts_it() {
		var buf = Encoding.ASCII.GetBytes("Plaintext");
		new RC4(Key).crypt(buf, 0, buf.Length);
		Assert.Equal(Cipher, buf);

		// A new instance restarts the keystream, so this second pass decrypts.
		new RC4(Key).crypt(buf, 0, buf.Length);
		Assert.Equal("Plaintext", Encoding.ASCII.GetString(buf));
	}

	[Fact]
	public void two_calls_over_halves_equal_one_call_over_the_whole() {
		var buf = Encoding.ASCII.GetBytes("Plaintext");
		var rc4 = new RC4(Key);
		// Crypting 4 bytes and then 5 must equal 9 bytes in one call, because the instance keeps
		// its keystream position.
		rc4.crypt(buf, 0, 4);
		rc4.crypt(buf, 4, buf.Length - 4);
		Assert.Equal(Cipher, buf);
	}

	[Fact]
	public void rejects_a_bad_range() {
		var rc4 = new RC4(Key);
		var buf = new byte[4];
		Assert.Throws<ArgumentNullException>(() => rc4.crypt(null, 0, 0));
		Assert.Throws<ArgumentOutOfRangeException>(() => rc4.crypt(buf, -1, 1));
		Assert.Throws<ArgumentOutOfRangeException>(() => rc4.crypt(buf, 0, -1));
		// Offset 1 plus count 4 overruns the 4-byte buffer even though each value alone is valid.
		// Assert.Throws wants exactly ArgumentException, not the out-of-range subclass.
		Assert.Throws<ArgumentException>(() => rc4.crypt(buf, 1, 4));
	}

} // class RC4Tests

} // namespace TitanUtil
