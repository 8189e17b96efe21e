/*
 * Runs the client against the shared server with command lines covering help, input and output
 * files, and refused values. Each refusal ends with code -1 and its message on the error stream.
 * The last test checks ArgumentsCollection on its own.
 */
using System.IO;
using VelneTro.BRK.BRKCommon;
using Xunit;

namespace VelneTro.BRK.BESUserAdminClient.Tests
{
	[Collection("client")]
	public class CommandLineTests
	{
		private readonly StandInServer server;

		public CommandLineTests(StandInServer server)
		{
			this.server = server;
		}

		private RunResult Run(params string[] args)
		{
			// A new TestSettings for each run gives a fresh log folder and no stored credentials.
			return Client.Run(new TestSettings(), args);
		}

		[Fact]
		public void HelpListsClientAndServerOptions()
		{
			foreach (string help in new string[] { "-?", "-h" })
			{
				RunResult result = Run("-n", server.Host, help);
				// Help ends the run with code 1, not 0.
				Assert.Equal(1, result.Code);
				Assert.Contains("Usage: BESUserAdminClient.exe [options]", result.Out);
				Assert.Contains("\n    -n <hostname>  The hostname", result.Out);
				Assert.Contains("\n    Optionally select one of the following:\n        -uac  Use UAC", result.Out);
				Assert.Contains("\n        -set_client_auth <credentials>  Client authentication credentials to be stored.\n            -set_p <password>", result.Out);
				// Server options are fetched from the host named by -n and listed after the
				// client's.
				Assert.Contains("Server Options for " + server.Host, result.Out);
				Assert.Contains("-delete -u <email>", result.Out);
			}
		}

		[Fact]
		public void HelpForOneCommandComesFromTheClientOrTheServer()
		{
			RunResult client = Run("-n", server.Host, "-help", "n");
			// The \r\n is part of the written help text; CapturingConsole adds only \n at the end.
			Assert.Contains("Help for command \"n\":\r\n    -n <hostname>  The hostname", client.Out);
			Assert.DoesNotContain("-i <input file>", client.Out);

			// add is not a client option, so its help comes from the server.
			RunResult fromServer = Run("-n", server.Host, "-help", "add");
			Assert.Contains("Help for command \"add\" from server \"" + server.Host + "\":\r\n-add -u <email>  Add a user.", fromServer.Out);

			RunResult none = Run("-n", server.Host, "-help", "nosuch");
			Assert.Contains("No help was found for command \"nosuch\".", none.Out);
		}

		[Fact]
		public void InputFileRunsOneCommandALineInFileOrder()
		{
			string input = Path.GetTempFileName();
			// The heading is u, then come two addresses with a blank line between. The blank line
			// is skipped, giving 2 commands.
			File.WriteAllText(input, "u\nfirst@example.com\n\nsecond@example.com\n");
			RunResult result = Run("-n", server.Host, "-username", "admin", "-password", "secret", "-add", "-i", input);
			Assert.Equal(0, result.Code);
			Assert.Contains("Running command 1 of 2...\nRunning command 2 of 2...", result.Out);
			// Each result row ends in \r\n from the server text, and the whole block ends in \n
			// from WriteLine.
			Assert.Contains("Command Results:\nUser,Result\r\nfirst@example.com,Added\r\nsecond@example.com,Added\n", result.Out);
		}

		[Fact]
		public void InputFileHeadingThatNamesAClientOptionIsRefused()
		{
			string input = Path.GetTempFileName();
			// The heading n names a client option, so CheckColumnHeaders refuses the file before
			// any command is made.
			File.WriteAllText(input, "u,n\nfirst@example.com,other\n");
			RunResult result = Run("-n", server.Host, "-username", "admin", "-password", "secret", "-add", "-i", input);
			Assert.Equal(-1, result.Code);
			Assert.Contains("A dissallowed column heading was found in the input file: n", result.Error);
			Assert.DoesNotContain("Running command", result.Out);
		}

		[Fact]
		public void OutputFileReceivesTheResults()
		{
			string output = Path.GetTempFileName();
			RunResult result = Run("-n", server.Host, "-username", "admin", "-password", "secret", "-add", "-u", "file@example.com", "-o", output);
			Assert.Equal(0, result.Code);
			// With -o the results go to the file and not to standard output.
			Assert.DoesNotContain("file@example.com", result.Out);
			Assert.Equal("User,Result\r\nfile@example.com,Added\n", File.ReadAllText(output));
		}

		[Fact]
		public void InvalidTimeoutAndLevelAreRefused()
		{
			// abc fails TryParse in CreateCommands; loud below matches none of the six levels in
			// ParseArguments.
			RunResult timeout = Run("-n", server.Host, "-cmdTimeout", "abc", "-find", "-u", "x@example.com");
			Assert.Equal(-1, timeout.Code);
			Assert.Contains("The value for the -cmdTimeout <seconds> parameter must be a whole number greater than zero.", timeout.Error);

			RunResult level = Run("-n", server.Host, "-v", "loud", "-find", "-u", "x@example.com");
			Assert.Equal(-1, level.Code);
			Assert.Contains("Invalid value \"loud\" for the -v <level> parameter. Allowed levels: trace | debug | info | warn | error | fatal", level.Error);
		}

		[Fact]
		public void ArgumentWithoutADashKeepsItsName()
		{
			// An argument without a dash splits at the equals sign and keeps its name; a flag
			// given alone reads as "true".
			ArgumentsCollection arguments = new ArgumentsCollection(new string[] { "server=host", "-v" });
			Assert.Equal("host", arguments["server"]);
			Assert.Equal("true", arguments["v"]);
		}
	}
}
