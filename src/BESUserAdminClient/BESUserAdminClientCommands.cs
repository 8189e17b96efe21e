/*
 * Turns the command line into server commands through two calls that must run in order.
 * ParseArguments lets buaArgParser split off the arguments meant for the server and applies any
 * log level option. CreateCommands then reads those arguments and the parser state. It sets the
 * web service timeout and builds a singly linked list of BUACommand objects that starts at
 * firstCommand, counting them in numberOfCommands. With an input file each non-blank line becomes
 * one command; otherwise the server arguments form a single command.
 */
using System;
using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient
{
	public partial class BESUserAdminClient
	{
		public virtual void ParseArguments(string[] args)
		{
			string thisMethod = "BESUserAdminClient.ParseArguments()";
			Logger.Debug("Entering method {0}", thisMethod);

			argumentsForServer = buaArgParser.ProcessArgs(args);

			if (buaArgParser.IsSet(ARGDEBUGLEVEL))
			{
				// Lowered so any case matches, e.g. "DEBUG" selects LogLevelEnum.DEBUG; any other
				// word throws and leaves the level unchanged.
				string level = buaArgParser.GetValue(ARGDEBUGLEVEL).ToLower();
				if (level == DEBUGLEVELTRACE) Logger.LogLevel = LogLevelEnum.TRACE;
				else if (level == DEBUGLEVELDEBUG) Logger.LogLevel = LogLevelEnum.DEBUG;
				else if (level == DEBUGLEVELINFO) Logger.LogLevel = LogLevelEnum.INFO;
				else if (level == DEBUGLEVELWARN) Logger.LogLevel = LogLevelEnum.WARN;
				else if (level == DEBUGLEVELERROR) Logger.LogLevel = LogLevelEnum.ERROR;
				else if (level == DEBUGLEVELFATAL) Logger.LogLevel = LogLevelEnum.FATAL;
				else
				{
					string errorMsg = string.Format("Invalid value \"{0}\" for the {1} parameter. Allowed levels: {2} | {3} | {4} | {5} | {6} | {7}", level, ARGDEBUGLEVEL, DEBUGLEVELTRACE, DEBUGLEVELDEBUG, DEBUGLEVELINFO, DEBUGLEVELWARN, DEBUGLEVELERROR, DEBUGLEVELFATAL);
					throw new ApplicationException(errorMsg);
				}
			}

			Logger.Debug("Exiting method {0}", thisMethod);
		}


		public virtual void CreateCommands()
		{
			string thisMethod = "BESUserAdminClient.CreateCommands()";
			Logger.Debug("Entering method {0}", thisMethod);

			int timeout = DEFAULT_TIMEOUT_VALUE_IN_SECONDS;
			// When the option is absent the default stays. When it is present TryParse overwrites
			// timeout, so "abc" fails, "0" parses but fails the lower bound, and "30" passes.
			if (buaArgParser.IsSet(ARGCMDTIMEOUT) && (!int.TryParse(buaArgParser.GetValue(ARGCMDTIMEOUT), out timeout) || (timeout < 1)))
			{
				string errorMsg = string.Format("The value for the {0} parameter must be a whole number greater than zero.", ARGCMDTIMEOUT);
				throw new ApplicationException(errorMsg);
			}
			// Seconds become milliseconds: 30 becomes 30000.
			AdminWebService.Instance.SetWSTimeout(timeout * 1000);

			if (buaArgParser.IsSet(ARGINPUTFILE))
			{
				string inputFile = BUAUACPathResolver.Instance.TranslatePath(buaArgParser.GetValue(ARGINPUTFILE));
				Logger.Info("Reading commands from input file: {0}", inputFile);
				BUAFileWrapper fileWrapper = BUAFileWrapper.Factory;
				fileWrapper.OpenTextFileForReading(inputFile);
				try
				{
					string headerLine = fileWrapper.ReadLine();
					// Null means the file is empty; a blank first line is refused as well.
					if ((headerLine == null) || (headerLine.Trim().Length < 1))
					{
						string errorMsg = String.Format("No column headings were found in the input file \"{0}\".", inputFile);
						throw new ApplicationException(errorMsg);
					}
					buaArgParser.CheckColumnHeaders(headerLine.Split(','));

					int serverArgumentsCount = (argumentsForServer == null) ? 0 : argumentsForServer.Length;
					BUACommand lastCommand = null;
					for (string line = fileWrapper.ReadLine(); line != null; line = fileWrapper.ReadLine())
					{
						// Blank lines are skipped and not counted, so they add no command.
						if (line.Trim().Length < 1) continue;

						// Four extra slots hold two flag and value pairs after the server
						// arguments. With 3 server arguments, indices 3 to 6 hold the heading
						// flag, the heading line, the data flag and the data line.
						string[] commandArguments = new string[serverArgumentsCount + 4];
						if (argumentsForServer != null) argumentsForServer.CopyTo(commandArguments, 0);
						commandArguments[serverArgumentsCount] = ARGINPUTFILEHEADER;
						commandArguments[serverArgumentsCount + 1] = headerLine;
						commandArguments[serverArgumentsCount + 2] = ARGINPUTFILESTRING;
						commandArguments[serverArgumentsCount + 3] = line;

						BUACommand command = new BUACommand(commandArguments);
						// The first command becomes the head and later ones are appended at the
						// tail, which keeps file order.
						if (lastCommand == null) firstCommand = command;
						else lastCommand.nextCommand = command;
						lastCommand = command;
						numberOfCommands++;
					}
				}
				finally
				{
					// Closes the file even when the heading check or a command throws.
					fileWrapper.CloseFile();
				}
			}
			else if (argumentsForServer != null)
			{
				// Without an input file the server arguments form the one command; with no server
				// arguments either, nothing is created here.
				firstCommand = new BUACommand(argumentsForServer);
				numberOfCommands = 1;
			}

			Logger.Debug("Created {0} command(s).", numberOfCommands);
			Logger.Debug("Exiting method {0}", thisMethod);
		}
	}
}
