/*
 * Runs the client end to end against the shared server with BAS and Active Directory logins, a
 * wrong password and a server-side failure. The last test makes a real TLS handshake with the
 * server. From inside it, the test calls ValidateCertIgnoreUntrustedRoot with the handshake's own
 * certificate and chain.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using VelneTro.BRK.BRKCommon;
using Xunit;

namespace VelneTro.BRK.BESUserAdminClient.Tests
{
	[Collection("client")]
	public class ServerConnectionTests
	{
		private readonly StandInServer server;

		public ServerConnectionTests(StandInServer server)
		{
			this.server = server;
		}

		[Fact]
		public void BasAuthenticationRunsTheCommand()
		{
			RunResult result = Client.Run(new TestSettings(), "-n", server.Host, "-username", "admin", "-password", "secret", "-add", "-u", "bas@example.com");
			Assert.Equal(0, result.Code);
			// A single command prints Running command... and ...Done instead of numbered lines.
			Assert.Contains("Running command...\n...Done\nCommand Results:\nUser,Result\r\nbas@example.com,Added", result.Out);
		}

		[Fact]
		public void ActiveDirectoryAuthenticationRunsTheCommand()
		{
			RunResult result = Client.Run(new TestSettings(), "-n", server.Host, "-username", "admin", "-password", "secret", "-ad_auth", "-domain", "EXAMPLE", "-add", "-u", "ad@example.com");
			Assert.Equal(0, result.Code);
			Assert.Contains("ad@example.com,Added", result.Out);
		}

		[Fact]
		public void WrongPasswordEndsInTheErrorLine()
		{
			RunResult result = Client.Run(new TestSettings(), "-n", server.Host, "-username", "admin", "-password", "wrong", "-find", "-u", "bas@example.com");
			Assert.Equal(-1, result.Code);
			Assert.Contains("ERROR: Error running command:", result.Error);
			// Even after the error, a results section is printed, holding only a comma.
			Assert.Contains("Command Results:\n,", result.Out);
		}

		[Fact]
		public void ServerFailureIsShownWithItsMessage()
		{
			RunResult result = Client.Run(new TestSettings(), "-n", server.Host, "-username", "admin", "-password", "secret", "-delete", "-u", "nobody@example.com");
			Assert.Equal(-1, result.Code);
			// The server's failure message fills the result column and the exit code is -1.
			Assert.Contains("nobody@example.com,User nobody@example.com was not found.", result.Out);
		}

		[Fact]
		public void UntrustedRootIsAcceptedAndNameMismatchRefusedUnlessTheHostIsExcluded()
		{
			// Each flag starts opposite to its expected value, so the assertions also show that
			// the callback ran.
			bool untrustedRoot = false;
			bool nameMismatch = true;
			bool excluded = false;
			// The request is never sent. It only supplies the host name that the validator
			// compares, in a case that differs from the excluded entry.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://BAS.example.com/");
			using (TcpClient tcp = new TcpClient("127.0.0.1", server.Port))
			using (SslStream ssl = new SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) =>
				{
					// Adds a name mismatch to the real errors, which the validator refuses unless
					// the host is excluded.
					SslPolicyErrors mismatch = errors | SslPolicyErrors.RemoteCertificateNameMismatch;
					untrustedRoot = X509Utilities.ValidateCertIgnoreUntrustedRoot(request, certificate, chain, errors);
					nameMismatch = X509Utilities.ValidateCertIgnoreUntrustedRoot(request, certificate, chain, mismatch);
					// The space after the semicolon is removed by Trim in the validator.
					X509Utilities.SetExcludedHosts("other.example.com; bas.example.com");
					excluded = X509Utilities.ValidateCertIgnoreUntrustedRoot(request, certificate, chain, mismatch);
					X509Utilities.SetExcludedHosts(null);
					// Returning true lets the handshake finish whatever the checks said.
					return true;
				}))
			{
				ssl.AuthenticateAsClient("localhost");
			}

			Assert.True(untrustedRoot);
			Assert.False(nameMismatch);
			Assert.True(excluded);
		}
	}
}
