using System;
using System.IO;
using System.Diagnostics;

namespace VelneTro.BRK.BRKCommon
{
	internal partial class RollingTextWriter : TraceListener
	{
		private string filename = "";
		private string currentLogDirectory = "";
		private string componentIdentifier;
		private string logDirectory;

		/// <summary>
		/// The day of the current file, set by GenerateFilename, so the first write of a new day
		/// triggers a rollover.
		/// </summary>
		private DateTime currentDate;
		private int currentFileNumber;

		// Anything less than '1' is the same as '0' == unlimited
		private long fileSizeLimit;

		// Anything less than '1' is the same as '1'
		// Anything more than '9999' is the same as '9999'
		private int numberOfFilesPerDayLimit;
		private bool logFilesDailyFolders;
		private int fileNumberSize;
		private FileStream fileStream;
		private StreamWriter traceWriter;
		private TextWriter syncedWriter;

		internal RollingTextWriter(string componentIdentifier, string logDirectory, long fileSizeLimit, int numberOfFilesPerDayLimit,
            bool logFilesDailyFolders)
		{
			this.componentIdentifier = componentIdentifier;
			this.logDirectory = logDirectory;

			// Anything less than '1' is the same as '0' == unlimited
			this.fileSizeLimit = (fileSizeLimit < 0) ? 0 : fileSizeLimit;

			// Anything less than '1' is the same as '1'
			// Anything more than '9999' is the same as '9999'
			this.numberOfFilesPerDayLimit = (numberOfFilesPerDayLimit < 1) ? 1 :
					(numberOfFilesPerDayLimit > 9999) ? 9999 : numberOfFilesPerDayLimit;

			this.logFilesDailyFolders = logFilesDailyFolders;

			currentFileNumber = 1;
			// Digit count of the limit, used for padding the file number, e.g. a limit of 100
			// gives width 3.
			fileNumberSize = this.numberOfFilesPerDayLimit.ToString().Length;

			filename = GenerateFilename();
			// Append and ReadWrite sharing let an existing file of the day be continued and read
			// while it is being written.
			fileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			traceWriter = new StreamWriter(fileStream);
			traceWriter.AutoFlush = true;
			// Synchronized wrapper makes each Write call thread-safe; the rollover check before it
			// is not inside that lock.
			syncedWriter = TextWriter.Synchronized(traceWriter);
		}

		public override void Write(string value)
		{
			CheckRollover(value.Length);
			syncedWriter.Write(value);
		}

		public override void WriteLine(string value)
		{
			// Adds 4 to allow for the line end when estimating the size.
			CheckRollover(value.Length + 4);       // MS LogFile's use 4 or 5 chars for each line end
			syncedWriter.WriteLine(value);
		}

		/// <summary>
		/// The size is an estimate in characters, compared against the file position in bytes.
		/// </summary>
		private void CheckRollover(int numberOfBytesToAdd)
		{
			bool doRollover = false;

			if (currentDate.CompareTo(DateTime.Today) != 0)
			{
				doRollover = true;
				// A new day always restarts numbering at 1.
				currentFileNumber = 1;
			}

			// Rolls to the next file only while under the daily file limit, when a size limit is
			// set, the write would pass it, the file is not empty and the write alone fits in a
			// file; otherwise it keeps appending past the limit. E.g. limit 1000, position 990, 20
			// chars: moves to file 2.
			if (currentFileNumber < numberOfFilesPerDayLimit &&
					fileSizeLimit > 0 &&
					(fileStream.Position + numberOfBytesToAdd) > fileSizeLimit &&
					fileStream.Position > 0 &&
					numberOfBytesToAdd <= fileSizeLimit)
			{
				doRollover = true;
				currentFileNumber++;
			}

			if (doRollover)
			{
				// Closes the old writers before opening the next file so the handle is released.
				traceWriter.Close();
				syncedWriter.Close();
				fileStream.Dispose();

				filename = GenerateFilename();
				fileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				traceWriter = new StreamWriter(fileStream);
				traceWriter.AutoFlush = true;
				syncedWriter = TextWriter.Synchronized(traceWriter);
			}
		}

		/// <summary>
		/// Must not run twice: the fields are not nulled after closing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				traceWriter.Close();
				syncedWriter.Close();
				fileStream.Dispose();
			}
		}

		public string Filename
		{
			get { return filename; }
		}

		public string CurrentLogDirectory
		{
			get { return currentLogDirectory; }
		}
	}
}
