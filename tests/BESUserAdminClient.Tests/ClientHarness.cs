/*
 * Test support for running the client in process. It provides one server process per test
 * collection, settings held in memory, a console that captures output, and Client.Run, which
 * resets the static singletons and calls Main. Test parallelization is off because every run
 * replaces shared static instances, and a parallel run would see another test's settings and
 * console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VelneTro.BRK.BRKCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneTro.BRK.BESUserAdminClient.Tests
{
	/// <summary>
	/// Starts the stand-in server from stubs/bas on a free port for the tests of one collection.
	/// </summary>
	public sealed class StandInServer : IDisposable
	{
		private readonly Process process;

		public string Host { get; private set; }
		public int Port { get; private set; }

		public StandInServer()
		{
			// Binding to port 0 lets the system pick a free port, which is read back and released
			// for the server to take.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Host = "localhost:" + Port;

			string folder = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(folder, "stubs/bas/bas_server.py")))
			{
				// Walks up from the test output folder. Trimming the trailing slash makes
				// GetDirectoryName move to the parent, e.g. "/repo/tests/bin/Debug/" gives
				// "/repo/tests/bin" rather than the same folder.
				folder = Path.GetDirectoryName(folder.TrimEnd('/'));
			}
			// The user name and password given here are the ones the tests pass with -username and
			// -password.
			ProcessStartInfo start = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --user admin --password secret", Path.Combine(folder, "stubs/bas/bas_server.py"), Port));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			process = Process.Start(start);
			// Standard error is drained and discarded so the server never blocks on a full pipe.
			process.ErrorDataReceived += (sender, e) => { };
			process.BeginErrorReadLine();
			// Reading the first output line waits until the server is listening.
			Assert.StartsWith("Listening on", process.StandardOutput.ReadLine());
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
		}
	}

	/// <summary>
	/// Classes marked Collection("client") share one StandInServer, created before the first of
	/// them runs and disposed after the last.
	/// </summary>
	[CollectionDefinition("client")]
	public class ClientCollection : ICollectionFixture<StandInServer>
	{
	}

	/// <summary>
	/// Settings kept in memory, so no test writes the settings of the user who runs it.
	/// </summary>
	public class TestSettings : SettingsWrapper
	{
		public string ClientAuthentication = "";
		public string ExcludedHosts = "";
		/// <summary>
		/// Each settings object gets a new folder, so LogText reads only the file of one run.
		/// </summary>
		public readonly string Logs = Path.Combine(Path.GetTempPath(), "bua-tests", Guid.NewGuid().ToString("N"));

		public override string LogFolder { get { return Logs; } }
		public override string ClientAuthenticationString { get { return ClientAuthentication; } set { ClientAuthentication = value; } }
		public override string CertValidationExcludedHosts { get { return ExcludedHosts; } }
		public override void Save() { }

		public string LogText()
		{
			// Reads the first file only, which suits runs that write a single log file.
			return File.ReadAllText(Directory.GetFiles(Logs)[0]);
		}
	}

	internal class CapturingConsole : ConsoleWriter
	{
		public readonly StringBuilder Out = new StringBuilder();
		public readonly StringBuilder Error = new StringBuilder();

		public override void Write(string value) { Out.Append(value); }
		/// <summary>
		/// Only \n ends each line here, which the tests' expected texts rely on.
		/// </summary>
		public override void WriteLine(string value) { Out.Append(value).Append('\n'); }
		public override void WriteToError(string value) { Error.Append(value); }
		public override void WriteLineToError(string value) { Error.Append(value).Append('\n'); }
	}

	public class RunResult
	{
		public int Code;
		public string Out;
		public string Error;
	}

	public static class Client
	{
		/// <summary>
		/// Runs Main as a new process of the client would, with fresh singletons.
		/// </summary>
		public static RunResult Run(TestSettings settings, params string[] args)
		{
			BUAArgParser.Instance = null;
			BESUserAdminClient.Instance = null;
			ProgramOutput.Instance = null;
			BUAUACPathResolver.Instance = null;
			AdminWebService.Instance = null;
			AdminUtilWebService.Instance = null;
			UtilWebService.Instance = null;
			// Settings and console are set to test objects rather than cleared. Main then reads
			// settings from memory and writes into the two builders returned below.
			SettingsWrapper.Instance = settings;
			CapturingConsole console = new CapturingConsole();
			ConsoleWriter.Instance = console;

			RunResult result = new RunResult();
			result.Code = BESUserAdminClient.Main(args);
			result.Out = console.Out.ToString();
			result.Error = console.Error.ToString();
			return result;
		}
	}
}
