/*
 * Passes every argument unchanged to the RollingTextWriter constructor and returns the new writer,
 * which the logging tests use directly.
 */
namespace VelneTro.BRK.BRKCommon
{
	internal static class RollingTextWriterFactory
	{
		public static RollingTextWriter GetRollingTextWriter(string componentIdentifier, string logDirectory, long fileSizeLimit,
			int numberOfFilesPerDayLimit, bool logFilesDailyFolders)
		{
			return new RollingTextWriter(componentIdentifier, logDirectory, fileSizeLimit, numberOfFilesPerDayLimit, logFilesDailyFolders);
		}
	}
}
