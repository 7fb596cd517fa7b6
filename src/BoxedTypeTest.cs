/*
 * Round-trips the smallest and largest value of every numeric type through BoxedType and logs
 * whether each comes back equal. Defining LOG_DEBUG keeps the OK lines, since Log.Debug calls are
 * dropped without it.
 */
#define LOG_DEBUG

using System;

namespace TitanUtil
{

public static class BoxedTypeTest {

#region Numeric types test patterns

	// the largest representable decimal value
	// 79228162514264337593543950335
	static decimal numeric_decimal_positive_largest =
		Decimal.MaxValue;

	// the least representable decimal value
	// -79228162514264337593543950335
	static decimal numeric_decimal_negative_least =
		Decimal.MinValue;

#endregion

	/// <summary>
	/// Decodes b.Value again for each log argument and for the return value, so each read exercises
	/// the decode path afresh.
	/// </summary>
	public static T Test<T>(T v) where T : struct, IConvertible, IFormattable {
		var b = new BoxedType<T>(v);

		// Equals compares the original with the decoded value, so any loss in the text form shows
		// up as FAIL.
		if (v.Equals(b.Value))
			Log.Debug("OK {0}({1}) == Boxed({2}): {3}",
			          typeof(T), v, b.Value, b.ToString());
		else
			Log.Warn("FAIL {0}({1}) != Boxed({2}): {3}",
			         typeof(T), v, b.Value, b.ToString());
		return b.Value;
	}

	public static void Run() {
		Test<sbyte>(SByte.MinValue);
		Test<sbyte>(SByte.MaxValue);

		Test<byte>(Byte.MinValue);
		Test<byte>(Byte.MaxValue);

		Test<short>(Int16.MinValue);
		Test<short>(Int16.MaxValue);

		Test<ushort>(UInt16.MinValue);
		Test<ushort>(UInt16.MaxValue);

		Test<int>(Int32.MinValue);
		Test<int>(Int32.MaxValue);

		Test<uint>(UInt32.MinValue);
		Test<uint>(UInt32.MaxValue);

		Test<long>(Int64.MinValue);
		Test<long>(Int64.MaxValue);

		Test<ulong>(UInt64.MinValue);
		Test<ulong>(UInt64.MaxValue);

		// Float and double extremes check the "r" format; without it, their default text may not
		// parse back to the same value.
		Test<float>(Single.MinValue);
		Test<float>(Single.MaxValue);

		Test<double>(Double.MinValue);
		Test<double>(Double.MaxValue);

		Test<decimal>(numeric_decimal_negative_least);
		Test<decimal>(numeric_decimal_positive_largest);
	} // Run

} // class BoxedTypeTest

} // namespace TitanUtil
