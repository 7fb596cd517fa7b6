// Stand-in for the Unity engine's Debug console, not the engine: it holds only
// what TitanUtil's Log calls, and writes to the process's standard streams.

using System;

namespace UnityEngine
{

public static class Debug {

	// as in Unity's editor
	public static bool isDebugBuild {
		get {
			return true;
		}
	}

	public static void Log(object message) {
		Console.Out.WriteLine(message);
	}

	public static void LogWarning(object message) {
		Console.Error.WriteLine("warning: {0}", message);
	}

	public static void LogError(object message) {
		Console.Error.WriteLine("error: {0}", message);
	}

	public static void LogException(Exception exception) {
		Console.Error.WriteLine("exception: {0}", exception);
	}

} // class Debug

} // namespace UnityEngine
