/*
 * Checks RollingTextWriter directly for rollover by size up to the daily file limit and for daily
 * folders. It then checks that -v debug lets debug lines into the client's log file. Each test
 * object gets its own temporary folder.
 */
using System;
using System.IO;
using VelneTro.BRK.BRKCommon;
using Xunit;

namespace VelneTro.BRK.BESUserAdminClient.Tests
{
	[Collection("client")]
	public class LoggingTests
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "bua-tests", Guid.NewGuid().ToString("N"));
		private readonly string today = DateTime.Today.ToString("yyyyMMdd");

		[Fact]
		public void RollsOverBySizeUpToTheDailyFileLimit()
		{
			// The limit is 100 bytes and 10 files a day. About two 40-character lines fit in each
			// file, so 30 lines fill nine files and the rest stay in file 10, past the limit. The
			// numbers pad to two digits.
			RollingTextWriter writer = RollingTextWriterFactory.GetRollingTextWriter("Test", folder, 100, 10, false);
			for (int i = 0; i < 30; i++)
			{
				writer.WriteLine(new string('x', 40));
			}
			writer.Close();

			string[] files = Directory.GetFiles(folder);
			Array.Sort(files);
			Assert.Equal(10, files.Length);
			Assert.Equal(Path.Combine(folder, "Test_" + today + "_01.log"), files[0]);
			Assert.Equal(Path.Combine(folder, "Test_" + today + "_10.log"), files[9]);
			Assert.True(new FileInfo(files[0]).Length <= 100);
			Assert.True(new FileInfo(files[9]).Length > 100);
		}

		[Fact]
		public void DailyFoldersHoldTheFilesOfTheirDay()
		{
			// With a limit of 1 file the number has one digit, giving "_1".
			RollingTextWriter writer = RollingTextWriterFactory.GetRollingTextWriter("Test", folder, 0, 1, true);
			writer.WriteLine("line");
			writer.Close();

			Assert.Equal(Path.Combine(folder, today), writer.CurrentLogDirectory);
			Assert.Equal("line" + Environment.NewLine, File.ReadAllText(Path.Combine(folder, today, "Test_" + today + "_1.log")));
		}

		[Fact]
		public void VerboseDebugPutsDebugLinesInTheLogFile()
		{
			TestSettings quiet = new TestSettings();
			RunResult result = Client.Run(quiet, "-help", "n");
			Assert.Contains("Log files being written to " + quiet.Logs + ".", result.Error);
			// At the default level, debug lines stay out of the file.
			Assert.DoesNotContain("Entering method", quiet.LogText());

			TestSettings verbose = new TestSettings();
			Client.Run(verbose, "-v", "debug", "-help", "n");
			Assert.Contains("DEBUG [BUAClient] Entering method BESUserAdminClient.GetHelp()", verbose.LogText());
		}
	}
}
