/*
 * Forwards each application setting to `Properties.Settings.Default` through virtual members. The
 * single instance comes from `Instance`, whose setter lets another object supply different values.
 * Most members are read-only. `DefaultServer` and `ClientAuthenticationString` can also be
 * assigned.
 */
namespace VelneTro.BRK.BESUserAdminClient
{
	public class SettingsWrapper
	{
		private static SettingsWrapper instance;
		public static SettingsWrapper Instance
		{
			get
			{
				if (SettingsWrapper.instance == null)
				{
					SettingsWrapper.instance = new SettingsWrapper();
				}

				return SettingsWrapper.instance;
			}
			set
			{
				SettingsWrapper.instance = value;
			}
		}

		public virtual string InstallFolder
		{
			get
			{
				return Properties.Settings.Default.InstallFolder;
			}
		}

		public virtual string DefaultServer
		{
			get
			{
				return Properties.Settings.Default.DefaultServer;
			}
			// The assignment changes the loaded settings object. `Save` is what writes it back to
			// storage.
			set
			{
				Properties.Settings.Default.DefaultServer = value;
			}
		}

		public virtual string LogFolder
		{
			get
			{
				return Properties.Settings.Default.LogFolder;
			}
		}

		public virtual byte ConsoleLogLevel
		{
			get
			{
				return Properties.Settings.Default.ConsoleLogLevel;
			}
		}

		public virtual byte FileLogLevel
		{
			get
			{
				return Properties.Settings.Default.FileLogLevel;
			}
		}

		public virtual int LogFileSizeLimit
		{
			get
			{
				return Properties.Settings.Default.LogFileSizeLimit;
			}
		}

		public virtual int LogFilesPerDayLimit
		{
			get
			{
				return Properties.Settings.Default.LogFilesPerDayLimit;
			}
		}

		public virtual string ClientAuthenticationString
		{
			get
			{
				return Properties.Settings.Default.ClientAuthenticationString;
			}
			set
			{
				// Like `DefaultServer`, this stays in memory until `Save` is called.
				Properties.Settings.Default.ClientAuthenticationString = value;
			}
		}

		public virtual bool LogFilesDailyFolders
		{
			get
			{
				return Properties.Settings.Default.LogFilesDailyFolders;
			}
		}

		public virtual void Save() 
		{
			// Persists the settings that were assigned through this wrapper.
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Returns the raw string. `BUAUACPathResolver` treats any value containing "yes", in any
		/// letter case, as enabled.
		/// </summary>
		public virtual string UseUACPath
		{
			get
			{
				return Properties.Settings.Default.UseUACPath;
			}
		}

		public virtual string CertValidationExcludedHosts
		{
			get
			{
				return Properties.Settings.Default.CertValidationExcludedHosts;
			}
		}
	}
}
