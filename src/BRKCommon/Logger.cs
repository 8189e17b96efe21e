using System;
using System.Diagnostics;

namespace VelneTro.BRK.BRKCommon
{
	/// <summary>
	/// Writes log messages to the file listener and to standard error, each filtered by its own
	/// level. Before Init, or after ShutDown, nothing goes to a file.
	/// </summary>
	internal static class Logger
	{
		private static string component;
		private static TraceListener eventListener;
		private static TraceListener fileListener;

		public static byte ConsoleLogLevel { get; set; }

		public static byte LogLevel { get; set; }

		/// <summary>
		/// The eventListener may be null; when given it receives the same lines as the file.
		/// </summary>
		public static void Init(string componentName, TraceListener eventListener, TraceListener fileListener)
		{
			component = componentName;
			Logger.eventListener = eventListener;
			Logger.fileListener = fileListener;
		}

		public static string GetFileDirectory()
		{
			RollingTextWriter rollingTextWriter = fileListener as RollingTextWriter;
			return (rollingTextWriter == null) ? null : rollingTextWriter.CurrentLogDirectory;
		}

		public static void ShutDown()
		{
			if (fileListener != null)
			{
				fileListener.Flush();
				fileListener.Close();
				fileListener = null;
			}
			eventListener = null;
		}

		public static void Debug(string format, params object[] args)
		{
			Write(LogLevelEnum.DEBUG, "DEBUG", format, args);
		}

		public static void Info(string format, params object[] args)
		{
			Write(LogLevelEnum.INFO, "INFO", format, args);
		}

		public static void Warning(string format, params object[] args)
		{
			Write(LogLevelEnum.WARN, "WARN", format, args);
		}

		public static void Error(string format, params object[] args)
		{
			Write(LogLevelEnum.ERROR, "ERROR", format, args);
		}

		/// <summary>
		/// Always written to standard output, never to the file.
		/// </summary>
		public static void ConsoleOnly(string format, params object[] args)
		{
			ConsoleWriter.Instance.WriteLine(Format(format, args));
		}

		/// <summary>
		/// Plain text may hold braces, such as exception messages, so it is formatted only when
		/// arguments are given.
		/// </summary>
		private static string Format(string format, object[] args)
		{
			return (args == null || args.Length == 0) ? format : String.Format(format, args);
		}

		private static void Write(byte level, string levelName, string format, object[] args)
		{
			if (level > LogLevel && level > ConsoleLogLevel)
			{
				return;
			}

			string message = Format(format, args);
			if (level <= LogLevel)
			{
				string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, levelName, component, message);
				if (fileListener != null)
				{
					fileListener.WriteLine(line);
				}
				if (eventListener != null)
				{
					eventListener.WriteLine(line);
				}
			}
			if (level <= ConsoleLogLevel)
			{
				ConsoleWriter.Instance.WriteLineToError(String.Format("{0}: {1}", levelName, message));
			}
		}
	}
}
