/*
 * Swaps Console.Out and Console.Error for StringWriters around calls to Log and checks where each
 * level goes. Each line must be prefixed with the calling class and method. Info goes to standard
 * output, while Warn, Error and Exception go to standard error, with the exception text before the
 * message. Debug and Raw print nothing without LOG_DEBUG. BoxedTypeTests uses capture too.
 */
using System;
using System.IO;
using Xunit;

// Log reaches the console through the UnityEngine stand-in: tests that
// capture Console.Out / Console.Error must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TitanUtil
{

public class LogTests {

	// runs the action with the console captured; returns { out, error }
	public static string[] capture(Action action) {
		var out_writer = new StringWriter();
		var err_writer = new StringWriter();
		// The old writers are restored in finally, so an action that throws does not leave later
		// tests writing into these StringWriters.
		var out_old = Console.Out;
		var err_old = Console.Error;
		Console.SetOut(out_writer);
		Console.SetError(err_writer);
		try {
			action();
		} finally {
			Console.SetOut(out_old);
			Console.SetError(err_old);
		}
		return new string[] { out_writer.ToString(), err_writer.ToString() };
	}

	/// <summary>
	/// The names log_levels and log_exception are part of the expected prefixes, so renaming them
	/// changes the expected text.
	/// </summary>
	static void log_levels() {
		Log.Info("info {0}", 1);
		Log.Warn("warn");
		Log.Error("error {0}", "x");
	}

	static void log_exception() {
		Log.Exception(new InvalidOperationException("bad state"), "failed {0}", 7);
	}

	[Fact]
	public void info_warn_error_are_prefixed_with_the_caller() {
		var got = capture(log_levels);
		string prefix = "[LogTests] log_levels: ";
		Assert.Contains(prefix + "info 1", got[0]);
		Assert.Contains(prefix + "warn", got[1]);
		Assert.Contains(prefix + "error x", got[1]);
		// Shows that Warn writes nothing to standard output.
		Assert.DoesNotContain("warn", got[0]);
	}

	[Fact]
	public void exception_logs_the_exception_then_the_message() {
		var got = capture(log_exception);
		int ex_at = got[1].IndexOf("System.InvalidOperationException: bad state");
		int msg_at = got[1].IndexOf("[LogTests] log_exception: failed 7");
		// got[1] is the failure message, so a failing run shows the captured error stream.
		Assert.True(ex_at >= 0 && msg_at > ex_at, got[1]);
	}

	[Fact]
	public void debug_and_raw_print_nothing_without_LOG_DEBUG() {
		var got = capture(() => {
			Log.Debug("debug text");
			Log.Raw("raw text");
		});
		Assert.DoesNotContain("debug text", got[0] + got[1]);
		Assert.DoesNotContain("raw text", got[0] + got[1]);
	}

} // class LogTests

} // namespace TitanUtil
