/*
 * Sends text to standard output or standard error through a replaceable single instance. The plain
 * methods leave the line open, and the `Line` variants add a line end.
 */
using System;

namespace VelneTro.BRK.BRKCommon
{
	internal class ConsoleWriter
	{
		private static ConsoleWriter instance;
		protected ConsoleWriter() { }

		public static ConsoleWriter Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ConsoleWriter();
				}

				return instance;
			}
			set
			{
				instance = value;
			}
		}

		public virtual void Write(string value)
		{
			Console.Out.Write(value);
		}

		public virtual void WriteLine(string value)
		{
			Console.Out.WriteLine(value);
		}

		public virtual void WriteToError(string value)
		{
			Console.Error.Write(value);
		}

		public virtual void WriteLineToError(string value)
		{
			Console.Error.WriteLine(value);
		}
	}
}
