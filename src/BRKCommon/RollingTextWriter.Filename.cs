using System;
using System.IO;

namespace VelneTro.BRK.BRKCommon
{
	internal partial class RollingTextWriter
	{
		/// <summary>
		/// Records today as the day of the file, so later writes on the same day do not roll over
		/// again, e.g. "BUAClient_20240131_01.log" for file 1 with a limit of 10 files a day.
		/// </summary>
		private string GenerateFilename()
		{
			currentDate = DateTime.Today;
			string day = currentDate.ToString("yyyyMMdd");

			currentLogDirectory = logFilesDailyFolders ? Path.Combine(logDirectory, day) : logDirectory;
			Directory.CreateDirectory(currentLogDirectory);

			return Path.Combine(currentLogDirectory, String.Format("{0}_{1}_{2}.log", componentIdentifier, day,
				currentFileNumber.ToString().PadLeft(fileNumberSize, '0')));
		}
	}
}
