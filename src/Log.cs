/*
 * Formats messages and sends them to the Unity console at four levels, plus an exception level. In
 * debug builds each line is prefixed with the calling type and method, and Debug and Raw calls are
 * kept only in files that define LOG_DEBUG.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using UnityEngine;

namespace TitanUtil
{

public static class Log {

	static readonly bool debug = UnityEngine.Debug.isDebugBuild;

	static string output(string fmt, params object[] args) {
		var buf = new StringBuilder();

		if (debug) {
			// Frame 0 is output, frame 1 is the public Log method, and frame 2 is its caller,
			// which names the prefix.
			var method = new System.Diagnostics.StackFrame(2).GetMethod();
			buf.Append("[");
			buf.Append(method.DeclaringType.Name);
			buf.Append("] ");
			buf.Append(method.Name);
			buf.Append(": ");
		}

		buf.Append(
			args.Length == 0 ? fmt : string.Format(fmt, args));
		return buf.ToString();
	}

	/// <summary>
	/// Calls are removed from callers whose file lacks LOG_DEBUG, so arguments there are not
	/// evaluated.
	/// </summary>
	[Conditional("LOG_DEBUG")]
	public static void Debug(string fmt, params object[] args) {
		UnityEngine.Debug.Log(Log.output(fmt, args));
	}

	public static void Info(string fmt, params object[] args) {
		UnityEngine.Debug.Log(Log.output(fmt, args));
	}

	public static void Warn(string fmt, params object[] args) {
		UnityEngine.Debug.LogWarning(Log.output(fmt, args));
	}

	public static void Error(string fmt, params object[] args) {
		UnityEngine.Debug.LogError(Log.output(fmt, args));
	}

	public static void Exception(Exception ex, string fmt, params object[] args) {
		// Logs the exception and stack first, then the formatted message as a separate error line.
		UnityEngine.Debug.LogException(ex);
		UnityEngine.Debug.LogError(Log.output(fmt, args));
	}

	[Conditional("LOG_DEBUG")]
	public static void Raw(string fmt, params object[] args) {
		UnityEngine.Debug.Log(args.Length == 0 ? fmt : string.Format(fmt, args));
	}

} // class Log

} // namespace TitanUtil
