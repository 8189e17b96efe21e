using System;
using System.IO;
using System.Text;

namespace VelneTro.BRK.BESUserAdminClient
{
	/// <summary>
	/// Holds at most one open reader and one open writer at a time; CloseFile releases both.
	/// </summary>
	public class BUAFileWrapper
	{
		private StreamReader fileStreamReader;
		private StreamWriter fileStreamWriter;

		private static BUAFileWrapper instance;

		protected BUAFileWrapper() { }

		/// <summary>
		/// Unlike the other singletons, a null instance is never cached, so each get returns a new
		/// wrapper with its own stream fields until a replacement is set.
		/// </summary>
		public static BUAFileWrapper Factory
		{
			get
			{
				if (instance == null)
					return new BUAFileWrapper();
				else
					return instance;
			}
			set
			{
				instance = value;
			}
		}

		/// <summary>
		/// Opening again without CloseFile replaces the reader field and leaves the earlier reader
		/// undisposed.
		/// </summary>
		public virtual void OpenTextFileForReading(string filename)
		{
			// File.OpenText just uses new StreamReader(path)
			fileStreamReader = File.OpenText(filename);
		}

		public virtual string ReadLine()
		{
			// ReadLine before OpenTextFileForReading, or after CloseFile, throws instead of a
			// NullReferenceException.
			if (fileStreamReader == null)
			{
				string message = "Attempting to read a file before it is opened.";
				throw new ApplicationException(message);
			}

			// Returns null at end of file.
			return fileStreamReader.ReadLine();
		}


		public virtual void OpenTextFileForWriting(string filename)
		{
			// Use a stream that always creates a new empty file (overwrites existing) and
			// always writes output as UTF-8.  The default File.CreateText uses the UTF-8
			// encoding without a Byte Order Mark; this encoding writes the BOM.
			UTF8Encoding encoding = new UTF8Encoding(true);
			// FileMode.Create truncates an existing file to zero length before writing.
			FileStream fs = File.Open(filename, FileMode.Create);
			fileStreamWriter = new StreamWriter(fs, encoding);
		}

		public virtual void WriteLine(string line)
		{
			if (fileStreamWriter == null)
			{
				string message = "Attempting to write a file before it is created.";
				throw new ApplicationException(message);
			}

			fileStreamWriter.WriteLine(line);
		}

		/// <summary>
		/// Safe to call repeatedly or with nothing open, since both fields are nulled after
		/// disposal.
		/// </summary>
		public virtual void CloseFile()
		{
			if (fileStreamReader != null)
			{
				fileStreamReader.Dispose();
				fileStreamReader = null;
			}

			if (fileStreamWriter != null)
			{
				fileStreamWriter.Dispose();
				fileStreamWriter = null;
			}
		}


		/// <summary>
		/// Uses a reader of its own, so a file already open for reading stays open.
		/// </summary>
		public virtual string GetFileContents(string filename)
		{
			StreamReader contentsReader = File.OpenText(filename);
			string contents = contentsReader.ReadToEnd();
			contentsReader.Dispose();
			return contents;
		}
	}
}
