/*
 * Checks that BoxedType<T> keeps int, float, decimal and long values, also after Value is set
 * again. ToString must show the value's characters as hex bytes XORed with one key, not as plain
 * text. BoxedTypeTest.Run must log 22 OK lines and no FAIL.
 */
using System;
using System.Linq;
using Xunit;

namespace TitanUtil
{

public class BoxedTypeTests {

	[Fact]
	public void values_round_trip_and_can_be_set_again() {
		Assert.Equal(-123456, new BoxedType<int>(-123456).Value);
		Assert.Equal(3.14159f, new BoxedType<float>(3.14159f).Value);
		Assert.Equal(-12.5m, new BoxedType<decimal>(-12.5m).Value);

		var boxed = new BoxedType<long>(1);
		boxed.Value = Int64.MaxValue;
		Assert.Equal(Int64.MaxValue, boxed.Value);
	}

	[Fact]
	public void to_string_shows_the_masked_bytes() {
		string text = "12345";
		string shown = new BoxedType<int>(12345).ToString();
		Assert.NotEqual(text, shown);

		// hex bytes, each the value's character under one mask
		var bytes = shown.Split('-').Select(h => Convert.ToByte(h, 16)).ToArray();
		Assert.Equal(text.Length, bytes.Length);
		// The key comes from the first byte and the first character, and every other byte must
		// decode with that same key.
		int key = bytes[0] ^ text[0];
		Assert.All(Enumerable.Range(0, text.Length),
		           i => Assert.Equal(text[i], (char)(bytes[i] ^ key)));
	}

	[Fact]
	public void self_check_logs_22_ok_lines() {
		var got = LogTests.capture(BoxedTypeTest.Run);
		// Both streams are joined so the count holds whichever one Log writes to.
		var lines = (got[0] + got[1]).Split('\n');
		Assert.Equal(22, lines.Count(l => l.StartsWith("[BoxedTypeTest] Test: OK ")));
		Assert.DoesNotContain(lines, l => l.Contains("FAIL"));
	}

} // class BoxedTypeTests

} // namespace TitanUtil
