/*
 * Thin wrappers over Unity's Debug log. The levelled form prefixes the context in brackets: a
 * string as it is, any other object by its type name, and null as empty.
 */
using UnityEngine;

namespace JalraTra.Core.Common
{
	public static class Logging
	{
		public enum Level
		{
			Verbose,
			Warning,
			Error
		}

		public static void Log(string message)
		{
			Debug.Log(message);
		}

		public static void Log(Level level, object context, string message)
		{
			// From AudioManager, Log(Level.Warning, this, "x") writes the warning "[AudioManager]
			// x".
			string contextName = context as string;
			if (contextName == null && context != null)
			{
				contextName = context.GetType().Name;
			}

			string line = "[" + contextName + "] " + message;
			switch (level)
			{
				case Level.Warning:
					Debug.LogWarning(line);
					break;

				case Level.Error:
					Debug.LogError(line);
					break;

				default:
					Debug.Log(line);
					break;
			}
		}

		public static void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			Debug.LogError(message);
		}
	}
}
