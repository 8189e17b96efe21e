/*
 * Checks storing client credentials with -set_client_auth under a -set_p password, using them
 * later with -p, and refusing a wrong password or a missing -set_p. The last test swaps in a file
 * wrapper that records the output path. It shows how -uac and -no_uac resolve a relative file
 * name.
 */
using System;
using Xunit;

namespace VelneTro.BRK.BESUserAdminClient.Tests
{
	[Collection("client")]
	public class CredentialsTests
	{
		private readonly StandInServer server;

		public CredentialsTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void StoredCredentialsAreUsedWithTheirPassword()
		{
			TestSettings settings = new TestSettings();
			RunResult stored = Client.Run(settings, "-set_client_auth", "-username admin -password secret", "-set_p", "pw");
			Assert.Equal(0, stored.Code);
			// The stored text does not hold the plain password.
			Assert.DoesNotContain("secret", settings.ClientAuthentication);

			TestSettings again = new TestSettings();
			Client.Run(again, "-set_client_auth", "-username admin -password secret", "-set_p", "pw");
			// Storing the same input twice gives different stored text.
			Assert.NotEqual(settings.ClientAuthentication, again.ClientAuthentication);

			// No -username or -password is given here; the credentials come from settings, opened
			// with pw.
			RunResult used = Client.Run(settings, "-p", "pw", "-n", server.Host, "-add", "-u", "stored@example.com");
			Assert.Equal(0, used.Code);
			Assert.Contains("stored@example.com,Added", used.Out);

			RunResult refused = Client.Run(settings, "-p", "wrong", "-n", server.Host, "-find", "-u", "stored@example.com");
			Assert.Equal(-1, refused.Code);
			Assert.Contains("Credentials invalid or password incorrect.", refused.Error);
		}

		[Fact]
		public void SetClientAuthWithoutPasswordIsASyntaxError()
		{
			TestSettings settings = new TestSettings();
			RunResult result = Client.Run(settings, "-set_client_auth", "-username admin -password secret");
			Assert.Equal(-1, result.Code);
			Assert.Contains("Mandatory argument \"-set_p\" not specified.", result.Error);
			// The refused run stores nothing.
			Assert.Equal("", settings.ClientAuthentication);
		}

		/// <summary>
		/// Records the path only and writes nothing to disk.
		/// </summary>
		private class RecordingFileWrapper : BUAFileWrapper
		{
			public string Filename;
			public override void OpenTextFileForWriting(string filename) { Filename = filename; }
			public override void WriteLine(string line) { }
			public override void CloseFile() { }
		}

		[Fact]
		public void UacPutsARelativeOutputPathUnderApplicationData()
		{
			RecordingFileWrapper files = new RecordingFileWrapper();
			BUAFileWrapper.Factory = files;
			try
			{
				Client.Run(new TestSettings(), "-uac", "-o", "results.csv", "-set_client_auth", "-username a -password b", "-set_p", "pw");
				Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), files.Filename);
				// The expected separator is a backslash, so this check assumes Windows paths.
				Assert.EndsWith(@"\results.csv", files.Filename);

				Client.Run(new TestSettings(), "-no_uac", "-o", "results.csv", "-set_client_auth", "-username a -password b", "-set_p", "pw");
				Assert.Equal("results.csv", files.Filename);
			}
			finally
			{
				// Factory is static, so it is reset here even when an assertion fails.
				BUAFileWrapper.Factory = null;
			}
		}
	}
}
