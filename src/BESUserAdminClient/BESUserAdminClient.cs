/*
 * Runs the command-line client that sends user-administration commands to a remote server through
 * web services. Main first sets up logging, then takes this class's singleton through a fixed
 * order: GetPassword splices stored credentials into the arguments, help or credential-storing
 * requests are handled, authentication is set up for the queued commands, each command in the
 * linked list from GetFirstCommand runs, and DisplayResults writes the gathered output. The
 * methods share the singleton's argument parser, the returnCode field and the shared output
 * buffer. Each web-service call is retried up to three times, but only when the error mentions the
 * SSL/TLS channel message.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Principal;
using System.Text;
using System.Web.Services;
using System.DirectoryServices.ActiveDirectory;
using System.Net;

using VelneTro.BRK.BRKCommon;


namespace VelneTro.BRK.BESUserAdminClient
{
	public partial class BESUserAdminClient
	{
		/// <summary>
		/// The first word of each option string is the switch and the rest is the placeholder text
		/// shown in help; GetPassword takes ARGPASSWORDONLY.Split(' ')[0] to get the bare "-p"
		/// switch.
		/// </summary>
		public const string ARGHOSTNAME = "-n <hostname>";
		public const string ARGINPUTFILE = "-i <input file>";
		public const string ARGOUTPUTFILE = "-o <output file>";
		public const string ARGDEBUGLEVEL = "-v <level>";
		public const string ARGCMDTIMEOUT = "-cmdTimeout <seconds>";
		public const string ARGPASSWORDONLY = "-p <password>";
		public const string ARGUSERNAME = "-username <user name>";
		public const string ARGUSERPASSWORD = "-password <password>";
		public const string ARGSQLUSERNAME = "-sqluser <user name>";
		public const string ARGSQLPASSWORD = "-sqlpass <password>";
		public const string ARGSSOAUTH = "-sso_auth";
		public const string ARGBASAUTH = "-bas_auth";
		public const string ARGMAILBOXAUTH = "-mailbox_auth";
		public const string ARGGWAUTH = "-gw_auth";
		public const string ARGACTIVEDIRECTORYAUTH = "-ad_auth";
		public const string ARGACTIVEDIRECTORYDOMAIN = "-domain <domain name>";
		public const string ARGHELP1 = "-?";
		public const string ARGHELP2 = "-h";
		public const string ARGHELP3 = "-help <command>";
		public const string ARGSETCLIENTAUTH = "-set_client_auth <credentials>";
		public const string ARGSETPASSWORD = "-set_p <password>";
		public const string ARGINPUTFILEHEADER = "-input_file_header";
		public const string ARGINPUTFILESTRING = "-input_file_data";
		public const string ARGUACPATHENABLE = "-uac";
		public const string ARGUACPATHDISABLE = "-no_uac";


		/// <summary>
		/// These level names are listed in the help text for the -v option.
		/// </summary>
		public const string DEBUGLEVELTRACE = "trace";
		public const string DEBUGLEVELDEBUG = "debug";
		public const string DEBUGLEVELINFO = "info";
		public const string DEBUGLEVELWARN = "warn";
		public const string DEBUGLEVELERROR = "error";
		public const string DEBUGLEVELFATAL = "fatal";

		/// <summary>
		/// ErrorMessageRequiresRetry looks for this text in an exception message, and it is the
		/// only error that makes the retry loops try again.
		/// </summary>
		public const string SSLTLSEXCEPTIONSTRING = "Could not create SSL/TLS secure channel.";

		public const string BUALOGSUBFOLDER = "Logs";
		public const string BUALOGSAPPDATASUBFOLDER = @"\Example Vendor\BlackBerry User Administration Tool Client\";

		/// <summary>
		/// Main returns one of these codes. RETURNHELP comes from the instance's returnCode after
		/// help was shown.
		/// </summary>
		public const int RETURNSUCCESS = 0;
		public const int RETURNHELP = 1;
		public const int RETURNERROR = -1;

		/// <summary>
		/// Sent as the identifier in encodeUsername to choose the external authenticator. Active
		/// Directory uses 111, which is also the number in the SSO service principal name.
		/// </summary>
		public const int DOMINO_PLUG_IN_IDENTIFIER = 101;
		public const int GROUPWISE_PLUG_IN_IDENTIFIER = 102;

		public const int ACTIVE_DIRECTORY_PLUG_IN_IDENTIFIER = 111;
		
		public const int DEFAULT_TIMEOUT_VALUE_IN_SECONDS = 300;


		private BUAArgParser buaArgParser;
		/// <summary>
		/// SetPassword refuses to run while this is non-null, and GetHelp sets it back to null.
		/// </summary>
		public string[] argumentsForServer;
		/// <summary>
		/// Backing field for Instance. It is created on first read unless a caller assigns one
		/// first.
		/// </summary>
		private static BESUserAdminClient instance;
		private string encodedUser;
		/// <summary>
		/// Head of a linked list that runs through nextCommand. SetUpAuthentication skips all
		/// server login when it is null.
		/// </summary>
		private BUACommand firstCommand;

		/// <summary>
		/// Main shows a "command n of m" progress line only when this is greater than 1.
		/// </summary>
		public int numberOfCommands;

		/// <summary>
		/// Set to RETURNHELP by GetHelp and to RETURNERROR by a failed RunCommand. Main returns it
		/// only when Main itself recorded no error.
		/// </summary>
		public int returnCode;


		/// <summary>
		/// Lazily creates the shared client on first read. Because the constructor is protected, a
		/// subclass instance assigned through the setter before Main reads this is the one that
		/// runs.
		/// </summary>
		public static BESUserAdminClient Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BESUserAdminClient();
				}
				return instance;
			}
			set
			{
				instance = value;
			}
		}


		public virtual BUACommand GetFirstCommand()
		{
			return firstCommand;
		}

		/// <summary>
		/// Registers every client option with the shared parser. Each exclusive group allows at
		/// most one of its members. An argument chained with a second AddMandatoryArgument comes
		/// paired with that argument, for example -username with -password, and secret values are
		/// marked for masking. It also stops HTTP requests from waiting for a 100-Continue reply
		/// before sending a body.
		/// </summary>
		protected BESUserAdminClient()
		{
			string thisMethod = "BESUserAdminClient.BESUserAdminClient()";
			Logger.Debug("Entering method {0}", thisMethod);

			buaArgParser = BUAArgParser.Instance;
			buaArgParser.AddOptionalArgument(ARGHOSTNAME, "The hostname, IP Address, or URL of the BAS server to connect to.");
			buaArgParser.AddOptionalArgument(ARGINPUTFILE, "The input file to read commands from.");
			buaArgParser.AddOptionalArgument(ARGOUTPUTFILE, "The output file to write command results to.");
			buaArgParser.AddOptionalArgument(ARGDEBUGLEVEL, string.Format("The level of debugging to log: {0} | {1} | {2} | {3} | {4} | {5}", DEBUGLEVELTRACE, DEBUGLEVELDEBUG, DEBUGLEVELINFO, DEBUGLEVELWARN, DEBUGLEVELERROR, DEBUGLEVELFATAL));
			buaArgParser.AddOptionalArgument(ARGCMDTIMEOUT, "The maximum time (in seconds) to wait for a command to finish before timing out.");

			BUAArgParser optionalPathGroup = buaArgParser.AddOptionalExclusiveGroup(null, "Optionally select one of the following:");
			optionalPathGroup.AddOptionalArgument(ARGUACPATHENABLE, "Use UAC compliant paths for input, output and log files.");
			optionalPathGroup.AddOptionalArgument(ARGUACPATHDISABLE, "Do not use UAC compliant paths for input, output and log files.");

			BUAArgParser optionalArgGroup = buaArgParser.AddOptionalExclusiveGroup(null, "Optionally select one of the following:");
			optionalArgGroup.AddMandatoryArgument(ARGHELP1, "Display help.");
			optionalArgGroup.AddMandatoryArgument(ARGHELP2, "Display help.");
			optionalArgGroup.AddMandatoryArgument(ARGHELP3, "Display help for a specific command.");

			optionalArgGroup.AddMandatoryArgument(ARGSETCLIENTAUTH, "Client authentication credentials to be stored.")
				.MaskArgumentValue()
				.AddMandatoryArgument(ARGSETPASSWORD, "Password for storing the client authentication credentials.")
				.MaskArgumentValue();
			optionalArgGroup.AddMandatoryArgument(ARGPASSWORDONLY, "Client password for using stored authentication credentials.")
				.MaskArgumentValue();
			optionalArgGroup.AddMandatoryArgument(ARGUSERNAME, "Authentication user name.")
				.AddMandatoryArgument(ARGUSERPASSWORD, "Authentication password.")
				.MaskArgumentValue();
			optionalArgGroup.AddMandatoryArgument(ARGSQLUSERNAME, "Authentication user name.")
				.AddMandatoryArgument(ARGSQLPASSWORD, "Authentication password.")
				.MaskArgumentValue();
			optionalArgGroup.AddMandatoryArgument(ARGSSOAUTH, "Use SSO Authentication (default).");

			BUAArgParser optionalArgGroup2 = buaArgParser.AddOptionalExclusiveGroup(null, "Optionally select one of the following:");
			optionalArgGroup2.AddMandatoryArgument(ARGBASAUTH, "Use BAS authentication (default when not using SSO Authentication).");
			optionalArgGroup2.AddMandatoryArgument(ARGMAILBOXAUTH, "Use Domino mailbox authentication.");
			optionalArgGroup2.AddMandatoryArgument(ARGGWAUTH, "Use Groupwise mailbox authentication.");
			optionalArgGroup2.AddMandatoryArgument(ARGACTIVEDIRECTORYAUTH, "Use Active Directory authentication.")
				.AddMandatoryArgument(ARGACTIVEDIRECTORYDOMAIN, "Authentication domain.");

			ServicePointManager.Expect100Continue = false;
			ServicePointManager.ServerCertificateValidationCallback += X509Utilities.ValidateCertIgnoreUntrustedRoot;

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Returns true only for errors whose message contains the SSL/TLS channel text. Every
		/// other error makes the callers stop at once.
		/// </summary>
		protected bool ErrorMessageRequiresRetry(string errorMsg)
		{
			if (errorMsg.Contains(SSLTLSEXCEPTIONSTRING)) return true;
			else return false;
		}


		/// <summary>
		/// Does nothing unless one of -?, -h or -help was given. Otherwise it sets returnCode to
		/// RETURNHELP and points the admin util service at the chosen server before any help call.
		/// </summary>
		public virtual void GetHelp()
		{
			string thisMethod = "BESUserAdminClient.GetHelp()";
			Logger.Debug("Entering method {0}", thisMethod);

			if (!buaArgParser.IsSet(ARGHELP1) && !buaArgParser.IsSet(ARGHELP2) && !buaArgParser.IsSet(ARGHELP3))
			{
				return;
			}

			returnCode = RETURNHELP;

			string server = GetServer();

			AdminUtilWebService.Instance.ServerAddress = server;

			if (buaArgParser.IsSet(ARGHELP3))
			{
				string command = buaArgParser.GetValue(ARGHELP3);
				// One leading dash is stripped and then added back, so "-help n" and "-help -n"
				// both look up "-n" in the local parser first.
				if (command[0] == '-') command = command.Substring(1);
				string helpString = buaArgParser.GetHelp("-" + command, "    ");
				if ((helpString == null) || (helpString.Length < 1))
				{
					// Asks the server only when the parser has no help for that name. The counter
					// drops only on SSL/TLS errors, so after three such failures, or after any
					// other error, the exception propagates to Main.
					for (int tries = 3; tries > 0; )
					{
						try
						{
							helpString = AdminUtilWebService.Instance.GetHelp(command);
						}
						catch (Exception ex)
						{
							if (ErrorMessageRequiresRetry(ex.Message))
							{
								tries--;
								if (tries < 1)
								{
									Logger.Error("Error getting help for command with no tries remaining: " + ex.Message);
									throw ex;
								}
								Logger.Warning("Error getting help for command with {1} {2} remaining: {0}", ex.Message, tries, (tries == 1) ? "try" : "tries");
							}
							else
							{
								Logger.Error("Error getting help for command: " + ex.Message);
								throw ex;
							}
							continue;
						}
						break;
					}

					if ((helpString == null) || (helpString.Length < 1))
					{
						ProgramOutput.Instance.AddLine(String.Format("No help was found for command \"{0}\".", command));
					}
					else
					{
						ProgramOutput.Instance.AddLine(String.Format("Help for command \"{0}\" from server \"{1}\":", command, server));
					}
				}
				else
				{
					ProgramOutput.Instance.AddLine(String.Format("Help for command \"{0}\":", command));
				}

				if ((helpString != null) && (helpString.Length > 0))
				{
					ProgramOutput.Instance.AddLine(helpString);
				}
			}
			else
			{
				// The usage text and client options go to the output before the server is
				// contacted, so they still appear if the server call then fails.
				ProgramOutput.Instance.AddLine("Usage: BESUserAdminClient.exe [options]\n\nClient Options:\n");
				ProgramOutput.Instance.AddLine(buaArgParser.GetHelp(null, "    "));
				ProgramOutput.Instance.AddLine(String.Format("Server Options for {0}:\n", server));

				for (int tries = 3; tries > 0; )
				{
					try
					{
						ProgramOutput.Instance.AddLine(AdminUtilWebService.Instance.GetHelp());
					}
					catch (Exception ex)
					{
						if (ErrorMessageRequiresRetry(ex.Message))
						{
							tries--;
							if (tries < 1)
							{
								Logger.Error("Error getting help with no tries remaining: " + ex.Message);
								ProgramOutput.Instance.AddLine(String.Format("    The following error occured while trying to get the server options:\n    {0}", ex.Message));
								throw ex;
							}
							Logger.Warning("Error getting help with {1} {2} remaining: {0}", ex.Message, tries, (tries == 1) ? "try" : "tries");
						}
						else
						{
							Logger.Error("Error getting help: " + ex.Message);
							ProgramOutput.Instance.AddLine(String.Format("    The following error occured while trying to get the server options:\n    {0}", ex.Message));
							throw ex;
						}
						continue;
					}
					break;
				}
			}

			// Clearing the server arguments and resetting the parser means the steps Main runs
			// after help find no server arguments.
			argumentsForServer = null;
			buaArgParser.Reset(null);
			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Runs only when -set_client_auth is given, and only on its own, never with an input file
		/// or server arguments. The credential text is encrypted using the -set_p value as the
		/// Crypto password. The Base64 of the cipher bytes is then saved in the settings, where
		/// GetPassword later reads it.
		/// </summary>
		public virtual void SetPassword()
		{
			string thisMethod = "BESUserAdminClient.SetPassword()";
			Logger.Debug("Entering method {0}", thisMethod);

			if (!buaArgParser.IsSet(ARGSETCLIENTAUTH))
			{
				Logger.Debug("Exiting method {0}", thisMethod);
				return;
			}

			if (buaArgParser.IsSet(ARGINPUTFILE) || (argumentsForServer != null))
			{
				string errorMsg = String.Format("The set password command (\"{0}\") can not be used with an input file or with other commands.", ARGSETCLIENTAUTH);
				throw new ApplicationException(errorMsg);
			}

			Crypto.Instance.Password = buaArgParser.GetValue(ARGSETPASSWORD);
			byte[] clientAuthentication = Crypto.Instance.Encrypt(buaArgParser.GetValue(ARGSETCLIENTAUTH));
			SettingsWrapper.Instance.ClientAuthenticationString = Convert.ToBase64String(clientAuthentication);
			SettingsWrapper.Instance.Save();

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Replaces the first "-p &lt;password&gt;" pair with the words decrypted from the stored
		/// credentials and keeps their position. For example, with args "-n h -p pw -i f" and
		/// stored text `-username bob -password "a ""b"" c"`, the result is "-n h -username bob
		/// -password" plus `a "b" c` plus "-i f". With no -p, the original array comes back
		/// unchanged.
		/// </summary>
		public virtual string[] GetPassword(string[] args)
		{
			string thisMethod = "BESUserAdminClient.GetPassword()";
			Logger.Debug("Entering method {0}", thisMethod);

			string clientPassword = null;
			Queue newArgs = new Queue();

			int i = 0;
			// The loop stops right after the first -p is consumed. The arguments that follow it
			// are appended only after the decrypted words.
			while ((i < args.Length) && (clientPassword == null))
			{
				if (args[i].Equals(ARGPASSWORDONLY.Split(' ')[0], StringComparison.OrdinalIgnoreCase))
				{
					if (i + 1 >= args.Length)
					{
						string errorMsg = string.Format("No value found for the {0} parameter.", ARGPASSWORDONLY);
						throw new ApplicationException(errorMsg);
					}
					i++;
					// A missing value, an empty value or a dash-led word without spaces counts as
					// another switch rather than a password, so it is rejected.
					if (args[i].Length == 0 || (args[i][0] == '-' && args[i].IndexOf(' ') == -1))
					{
						string errorMsg = string.Format("No value found for the {0} parameter.", ARGPASSWORDONLY);
						throw new ApplicationException(errorMsg);
					}
					clientPassword = args[i].Trim();
					i++;
				}
				else
				{
					newArgs.Enqueue(args[i]);
					i++;
				}
			}

			if (clientPassword == null)
			{
				Logger.Debug("The {0} parameter was not found.", ARGPASSWORDONLY);
				Logger.Debug("Exiting method {0}", thisMethod);
				return args;
			}

			string cipherString = SettingsWrapper.Instance.ClientAuthenticationString;
			if ((cipherString == null) || (cipherString.Length < 1))
			{
				string errorMsg = String.Format("Credentials have not previously been set using the {0} command.", ARGSETCLIENTAUTH);
				throw new ApplicationException(errorMsg);
			}
			Crypto.Instance.Password = clientPassword;

			byte[] decodedCipherText = Convert.FromBase64String(cipherString);

			string clientAuthentication;
			// Any decryption failure, including a wrong password, is logged only at debug level
			// and reported with the same generic message used for malformed credentials.
			try
			{
				clientAuthentication = Crypto.Instance.Decrypt(decodedCipherText);
			}
			catch (Exception ex)
			{
				Logger.Debug("Decrypt function failed due to the following error: {0}", ex.Message);
				string errorMsg = @"Credentials invalid or password incorrect.";
				throw new ApplicationException(errorMsg);
			}

			// Splits the decrypted text on spaces. A word that starts with a double quote runs to
			// the closing quote, a doubled quote inside it stands for one literal quote, and any
			// other quote inside it, or an unclosed quote, is rejected.
			int p = 0;
			int wordStart = -1;
			bool isInQuotes = false;

			while (p < clientAuthentication.Length)
			{
				if (isInQuotes)
				{
					p = clientAuthentication.IndexOf('\"', p);
					if (p == -1)
					{
						Logger.Debug(@"decrypted credentials contain an unmatched double-quote.");
						string errorMsg = @"Credentials invalid or password incorrect.";
						throw new ApplicationException(errorMsg);
					}

					// A doubled quote is skipped as an escaped character, and the search for the
					// closing quote goes on after it.
					if (((p + 1) < clientAuthentication.Length) && (clientAuthentication[p + 1] == '\"'))
					{
						p = p + 2;
					}
					else if (((p + 1) < clientAuthentication.Length) && (clientAuthentication[p + 1] != ' '))
					{
						Logger.Debug(@"decrypted credentials contain an unescaped double-quote character within an argument.");
						string errorMsg = @"Credentials invalid or password incorrect.";
						throw new ApplicationException(errorMsg);
					}
					else
					{
						// The closing quote is followed by a space or by the end of the text, so
						// the quoted word ends here and its escaped quotes are collapsed.
						newArgs.Enqueue(clientAuthentication.Substring(wordStart, p - wordStart).Replace("\"\"", "\"").Trim());
						wordStart = -1;
						p++;
						isInQuotes = false;
					}
				}
				else if (clientAuthentication[p] == ' ')
				{
					if (wordStart > -1)
					{
						newArgs.Enqueue(clientAuthentication.Substring(wordStart, p - wordStart));
						wordStart = -1;
					}
					p++;
				}
				else if (clientAuthentication[p] == '\"')
				{
					isInQuotes = true;
					wordStart = p + 1;
					p++;
				}
				else if (wordStart < 0)
				{
					wordStart = p;
					p++;
				}
				else
				{
					p++;
				}
			}
			// Flushes a final unquoted word that ran to the end of the text with no trailing
			// space.
			if (wordStart > -1)
			{
				newArgs.Enqueue(clientAuthentication.Substring(wordStart, p - wordStart));
				wordStart = -1;
			}

			while (i < args.Length)
			{
				newArgs.Enqueue(args[i]);
				i++;
			}

			int j = 0;
			string[] newArgsArray = new string[newArgs.Count];
			try
			{
				while (newArgs.Count > 0)
				{
					newArgsArray[j] = (string)newArgs.Dequeue();
					j++;
				}
			}
			catch (Exception ex)
			{
				Logger.Debug("Exception thrown when dequeuing arguments after client authentication was retrieved.");
				throw ex;
			}

			Logger.Debug("Exiting method {0}", thisMethod);
			return newArgsArray;
		}


		private string GetServer()
		{
			string thisMethod = "BESUserAdminClient.GetServer()";
			Logger.Debug("Entering method {0}", thisMethod);

			string server = buaArgParser.IsSet(ARGHOSTNAME) ? buaArgParser.GetValue(ARGHOSTNAME) : SettingsWrapper.Instance.DefaultServer;
			if ((server.Length > 8) && (server.Substring(0, 8).Equals("https://")))
			{
				server = server.Substring(8);
			}
			if ((server.Length > 7) && (server.Substring(0, 7).Equals(@"http://")))
			{
				server = server.Substring(7);
			}
			if (server.IndexOf('/') > -1)
			{
				server = server.Substring(0, server.IndexOf('/'));
			}

			Logger.Debug("GetServer returning {0} as the hostname.", server);
			Logger.Debug("Exiting method {0}", thisMethod);
			return server;
		}


		/// <summary>
		/// Picks credentials in this order: -username/-password, then -sqluser/-sqlpass, then SSO.
		/// It asks the server to encode the user name and gives the encoded name and the password
		/// to the admin service. This needs the command list to be built first, because it returns
		/// early when firstCommand is null.
		/// </summary>
		public virtual void SetUpAuthentication()
		{
			string thisMethod = "BESUserAdminClient.SetUpAuthentication()";
			Logger.Debug("Entering method {0}", thisMethod);
			if (firstCommand == null)
			{
				Logger.Debug("Authentication not required.");
				Logger.Debug("Exiting method {0}", thisMethod);
				return;
			}

			Logger.Debug("Setting up authentication to run commands.");

			UtilWebService.Instance.ServerAddress = GetServer();
			AdminWebService.Instance.ServerAddress = GetServer();

			string username = "";
			string password;
			bool forceSSO = false;
			
			encodeUsername toEncode = new encodeUsername();
			if (buaArgParser.IsSet(ARGUSERNAME))
			{
				username = buaArgParser.GetValue(ARGUSERNAME);
				password = buaArgParser.GetValue(ARGUSERPASSWORD);
			}
			else if (buaArgParser.IsSet(ARGSQLUSERNAME))
			{
				username = buaArgParser.GetValue(ARGSQLUSERNAME);
				password = buaArgParser.GetValue(ARGSQLPASSWORD);
			}
			else
			{
				//SSO
				forceSSO = true;
				username = WindowsIdentity.GetCurrent().Name;
				if (username.IndexOf(@"\") > -1) {
					username = username.Substring(username.IndexOf(@"\") + 1);
				}

				//build the spn
				string hostname = GetServer().ToUpper();

				if ( hostname.IndexOf(':') > -1 ) {
					hostname = hostname.Substring(0, hostname.IndexOf(':'));
				}

				string domain = hostname.Substring( hostname.IndexOf('.') + 1);
				string SPN = "BASPLUGIN111/" + hostname + "@" + domain;
				int MAXSPNEGOTOKENLENGTH = 10000;
				StringBuilder strBuilder = new StringBuilder(MAXSPNEGOTOKENLENGTH);

				//Get the SPNEGO token for the currently logged on user and the spn
				SSOWrapper ssoWrapper = SSOWrapper.Factory;
				// The SPNEGO token written into the builder, whose capacity is 10000, is sent as
				// the password for SSO.
				ssoWrapper.GetSPNEGOTokenForPrincipal(SPN, strBuilder, MAXSPNEGOTOKENLENGTH);				
				password = strBuilder.ToString();
			}

			toEncode.username = username;

			// Plain -username or -sqluser logins without an auth flag leave type unset. The
			// external type is set only for -ad_auth, -mailbox_auth, -gw_auth or SSO.
			if (buaArgParser.IsSet(ARGACTIVEDIRECTORYAUTH)|| buaArgParser.IsSet(ARGMAILBOXAUTH) || buaArgParser.IsSet(ARGGWAUTH) || forceSSO)
			{
				ExternalAuthenticatorTypesEnum type = new ExternalAuthenticatorTypesEnum();
				type.@enum = ExternalAuthenticatorTypesEnumType.external;
				type.enumSpecified = true;
				toEncode.type = type;

				// -ad_auth is checked before SSO, so when both apply the domain comes from -domain
				// and credentialType stays unset.
				if (buaArgParser.IsSet(ARGACTIVEDIRECTORYAUTH))
				{
					toEncode.domain = buaArgParser.GetValue(ARGACTIVEDIRECTORYDOMAIN);
					toEncode.identifier = ACTIVE_DIRECTORY_PLUG_IN_IDENTIFIER;
				}
				else if (forceSSO)
				{
					//SSO
					toEncode.credentialType = "1";
					Domain domain = Domain.GetCurrentDomain();
					toEncode.domain = domain.Name;
					toEncode.identifier = ACTIVE_DIRECTORY_PLUG_IN_IDENTIFIER;
				}
				else if (buaArgParser.IsSet(ARGMAILBOXAUTH))
				{
					toEncode.identifier = DOMINO_PLUG_IN_IDENTIFIER;
				}
				else
				{
					toEncode.identifier = GROUPWISE_PLUG_IN_IDENTIFIER;
				}
			}

			encodeUsernameResponse response = null;
			// Uses the same three-try rule as the help calls. On success the loop breaks with
			// response set, and any failure that is not retried leaves this method by throwing.
			for (int tries = 3; tries > 0;)
			{
				try
				{
					response = UtilWebService.Instance.encodeUsername(toEncode);
				}
				catch (Exception ex)
				{
					if (ErrorMessageRequiresRetry(ex.Message))
					{
						tries--;
						if (tries < 1)
						{
							Logger.Error("Error setting up authentication with no tries remaining: " + ex.Message);
							throw ex;
						}
						Logger.Warning("Error setting up authentication with {1} {2} remaining: {0}", ex.Message, tries, (tries == 1) ? "try" : "tries");
					}
					else
					{
						Logger.Error("Error setting up authentication: " + ex.Message);
						throw ex;
					}
					continue;
				}
				break;
			}
			encodedUser = response.returnValue;
			Logger.Debug("Encoded username for BAS calls is: {0}", encodedUser);

			AdminWebService.Instance.SetCredentials(encodedUser, password);

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Sends one command's arguments to the admin service and never throws for call failures. A
		/// failed call adds a line of "," plus the error message and sets returnCode to
		/// RETURNERROR. A non-success status adds the result data followed by a comma and the
		/// status message.
		/// </summary>
		public virtual void RunCommand(BUACommand buaCommand)
		{
			string thisMethod = "BESUserAdminClient.RunCommand()";
			Logger.Debug("Entering method {0}", thisMethod);

			ExecuteCmdResult cmdResult = null;
			string errorMessage = null;
			for (int tries = 3; tries > 0;)
			{
				try
				{
					cmdResult = AdminWebService.Instance.ExecuteCommand(buaCommand.arguments).returnValue;
					// Setting tries to -1 ends the loop after a successful call. The non-retryable
					// error branch below does the same.
					tries = -1;
				}
				catch (Exception ex)
				{
					if (ErrorMessageRequiresRetry(ex.Message))
					{
						tries--;
						if (tries < 1)
						{
							Logger.Error("Error running command with no tries remaining: " + ex.Message);
							errorMessage = ex.Message;
							Logger.Debug(ex.StackTrace);
						}
						else
						{
							Logger.Warning("Error running command with {1} {2} remaining: {0}", ex.Message, tries, (tries == 1) ? "try" : "tries");
						}
					}
					else
					{
						Logger.Error("Error running command: " + ex.Message);
						errorMessage = ex.Message;
						Logger.Debug(ex.StackTrace);
						tries = -1;
					}
				}
			}
			if (cmdResult == null)
			{
				ProgramOutput.Instance.AddLine("," + errorMessage);
				returnCode = RETURNERROR;
			}
			else if ((cmdResult.executeCmdReturnStatus.codeSpecified) && (cmdResult.executeCmdReturnStatus.code == ExecuteCmdReturnStatusEnumType.success))
			{
				ProgramOutput.Instance.AddHeaders(cmdResult.headerData);
				ProgramOutput.Instance.AddLine(cmdResult.resultData);
			}
			else
			{
				returnCode = RETURNERROR;
				Logger.Error(cmdResult.executeCmdReturnStatus.message);
				ProgramOutput.Instance.AddHeaders(cmdResult.headerData);
				ProgramOutput.Instance.AddLine(cmdResult.resultData + "," + cmdResult.executeCmdReturnStatus.message);
			}

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Writes the output gathered so far to the -o file, with its path mapped through the UAC
		/// resolver, or to the console when -o is absent.
		/// </summary>
		public virtual void DisplayResults()
		{
			string thisMethod = "BESUserAdminClient.DisplayResults()";
			Logger.Debug("Entering method {0}", thisMethod);

			if (buaArgParser.IsSet(ARGOUTPUTFILE))
			{
				string outputFile = BUAUACPathResolver.Instance.TranslatePath(buaArgParser.GetValue(ARGOUTPUTFILE));
				Logger.Info("Writing results to output file: {0}", outputFile);
				ProgramOutput.Instance.DumpToFile(outputFile);
			}
			else
			{
				Logger.ConsoleOnly("Command Results:");
				ProgramOutput.Instance.DumpToConsole();
			}

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		/// <summary>
		/// Logging setup comes first, and if it fails the process returns RETURNERROR before any
		/// argument is read. Results are displayed even after a failed run, so partial output is
		/// still written. The return code is Main's own error if it recorded one, and the
		/// instance's returnCode otherwise.
		/// </summary>
		public static int Main(string[] args)
		{
			int returnCode = RETURNSUCCESS;
			SettingsWrapper settings = SettingsWrapper.Instance;

			try
			{
				// Display Copyright notice.
				Assembly entryPointAssembly = Assembly.GetExecutingAssembly();
				string productName = ((AssemblyProductAttribute)entryPointAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
				string fileCopyright = ((AssemblyCopyrightAttribute)entryPointAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
				string startupMsg = string.Format("{0} Version {1}\n{2}", productName, entryPointAssembly.GetName().Version.ToString(4), fileCopyright);

				// Set the debug level based on what is in the config file.
				Logger.ConsoleLogLevel = settings.ConsoleLogLevel;
				Logger.LogLevel = settings.FileLogLevel;

// We must determine paths for logging before the BUAArgParser is initialized.
				BUAUACPathResolver.Instance.SetUseUACPath(args);
// Detemine the path for the log
				string logPath = null;
				if (settings.LogFolder.Length > 0)
				{
					logPath = settings.LogFolder;
				}
				else
				{
					if (BUAUACPathResolver.Instance.UseUACPath)
					{
						logPath = BUAUACPathResolver.Instance.TranslatePath(BUALOGSUBFOLDER);
					}
					else
					{
						logPath = settings.InstallFolder;
						// A separator is added only when the install folder lacks a trailing
						// backslash, so both "C:\App" and "C:\App\" become "C:\App\Logs".
						if (logPath.LastIndexOf('\\') != logPath.Length - 1)
						{
							logPath = settings.InstallFolder + @"\" + BUALOGSUBFOLDER;
						}
						else
						{
							logPath = settings.InstallFolder + BUALOGSUBFOLDER;
						}
					}
				}

				Logger.Init("BUAClient"
						, null
						, RollingTextWriterFactory.GetRollingTextWriter( 
							  "BUAClient"
							, logPath
							, settings.LogFileSizeLimit
							, settings.LogFilesPerDayLimit
							, settings.LogFilesDailyFolders
							)
						);
				Logger.Debug(startupMsg);
				
				ConsoleWriter.Instance.WriteLineToError(String.Format("{0}\n", startupMsg));
				ConsoleWriter.Instance.WriteLineToError(String.Format("Log files being written to {0}.\n", Logger.GetFileDirectory()));

				X509Utilities.SetExcludedHosts(settings.CertValidationExcludedHosts);
			}
			catch (Exception ex)
			{
				ConsoleWriter.Instance.WriteLine(String.Format("Error while initializing the logs: {0}", ex.Message));
				if (settings.ConsoleLogLevel > LogLevelEnum.DEBUG)
				{
					ConsoleWriter.Instance.WriteLine(ex.StackTrace);
					while (ex.InnerException != null)
					{
						ex = ex.InnerException;
						ConsoleWriter.Instance.WriteLine(String.Format("caused by: {0}", ex.Message));
						ConsoleWriter.Instance.WriteLine(ex.StackTrace);
					}
				}
				return RETURNERROR;
			}

			BESUserAdminClient thisInstance = Instance;

			try
			{
				// GetPassword must run before ParseArguments so that the decrypted credential
				// words are parsed like options typed on the command line.
				args = thisInstance.GetPassword(args);
				thisInstance.ParseArguments(args);
				thisInstance.GetHelp();
				thisInstance.SetPassword();
				thisInstance.CreateCommands();
				thisInstance.SetUpAuthentication();
				BUACommand currentCommand = thisInstance.GetFirstCommand();
				int commandNumber = 1;
				// Commands run in list order. An exception thrown here skips every remaining
				// command and jumps to the shared error handler.
				while (currentCommand != null)
				{
					if (thisInstance.numberOfCommands > 1)
					{
						Logger.ConsoleOnly("Running command {0} of {1}...", commandNumber, thisInstance.numberOfCommands);
					}
					else
					{
						Logger.ConsoleOnly("Running command...");
					}
					thisInstance.RunCommand(currentCommand);
					currentCommand = currentCommand.nextCommand;
					commandNumber++;
				}
				Logger.ConsoleOnly("...Done");
			}
			catch (Exception ex)
			{
				Logger.Error("{0}", ex.Message);
				Logger.Debug(ex.StackTrace);
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
					Logger.Debug("caused by: {0}", ex.Message);
					Logger.Debug(ex.StackTrace);
				}
				returnCode = RETURNERROR;
			}

			try
			{
				thisInstance.DisplayResults();
			}
			catch (Exception ex)
			{
				Logger.Error("{0}", ex.Message);
				Logger.Debug(ex.StackTrace);
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
					Logger.Debug("caused by: {0}", ex.Message);
					Logger.Debug(ex.StackTrace);
				}
				returnCode = RETURNERROR;
			}

			Logger.ShutDown();

			// A help request or a failed command reported through the instance's returnCode is
			// returned only when Main itself saw no exception.
			if (returnCode == RETURNSUCCESS) returnCode = thisInstance.returnCode;
			return returnCode;
		}

	}
}
