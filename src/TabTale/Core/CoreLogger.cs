/*
 * Keeps a list of module names, each registered once to get an integer id. Each message is
 * prefixed with its module's name and sent to Unity's error, warning or plain log by severity.
 * Index 0 is always "General", which the overloads without a module use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
	// The game's logger: messages go to the Unity console with their severity and module.
	public static class CoreLogger
	{
		/// <summary>
		/// The levels go up in steps of 100, but Log only tests the Warning (500) and Error (600)
		/// thresholds, so Trace through Notice all go to Debug.Log.
		/// </summary>
		public const int Trace = 100, Info = 200, Debug = 300, Notice = 400, Warning = 500, Error = 600, Critical = 700;

		private static readonly List<string> _modules = new List<string> { "General" };

		public static int RegisterModule(string name)
		{
			// A name registered twice gets its first index back, so the list never holds the same
			// name twice.
			int index = _modules.IndexOf(name);
			if (index >= 0)
				return index;
			_modules.Add(name);
			return _modules.Count - 1;
		}

		public static void Log(int severity, int module, string message)
		{
			// An id outside the registered range is printed as the number itself; for example,
			// module 7 with three names registered gives "[7] message".
			string line = string.Format("[{0}] {1}", module >= 0 && module < _modules.Count ? _modules[module] : module.ToString(), message);
			if (severity >= Error)
				UnityEngine.Debug.LogError(line);
			else if (severity >= Warning)
				UnityEngine.Debug.LogWarning(line);
			else
				UnityEngine.Debug.Log(line);
		}

		public static void LogDebug(string message) { Log(Debug, 0, message); }
		public static void LogDebug(int module, string message) { Log(Debug, module, message); }
		/// <summary>
		/// The tag goes into the message text and the line is logged under General, not under a
		/// module of that name.
		/// </summary>
		public static void LogDebug(string tag, string message) { Log(Debug, 0, tag + ": " + message); }
		public static void LogInfo(int module, string message) { Log(Info, module, message); }
		public static void LogNotice(int module, string message) { Log(Notice, module, message); }
		public static void LogWarning(string message) { Log(Warning, 0, message); }
		public static void LogWarning(int module, string message) { Log(Warning, module, message); }
		public static void LogError(string message) { Log(Error, 0, message); }
		public static void LogError(int module, string message) { Log(Error, module, message); }
	}

	public static class LoggerModules
	{
		/// <summary>
		/// This runs when LoggerModules is first touched, and the index it gets back is the module
		/// value callers pass to the log methods.
		/// </summary>
		public static readonly int InputSystem = CoreLogger.RegisterModule("InputSystem");
	}
}
