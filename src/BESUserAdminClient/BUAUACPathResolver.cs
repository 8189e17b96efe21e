/*
 * Decides once whether relative paths are redirected under the user's application data folder. It
 * then rewrites paths to match that decision.
 */
using System;

namespace VelneTro.BRK.BESUserAdminClient
{
	public class BUAUACPathResolver
	{
		private static BUAUACPathResolver instance;
		private bool useUACPath;
		private bool useUACPathSet;
		public static BUAUACPathResolver Instance
		{
			get
			{
				if (BUAUACPathResolver.instance == null)
				{
					BUAUACPathResolver.instance = new BUAUACPathResolver();
				}

				return BUAUACPathResolver.instance;
			}
			set
			{
				BUAUACPathResolver.instance = value;
			}
		}
		
		protected BUAUACPathResolver() { }

		public bool UseUACPath
		{
			get { return useUACPath; }
		}

		private static bool ArgsContainsString(string[] args, string searchString)
		{
			if (args == null)
			{
				return false;
			}
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				if (arg.Equals(searchString, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool SetUseUACPath(string[] args)
		{
			// An enable argument wins over everything. Otherwise the setting decides, unless a
			// disable argument is present. For example, setting "Yes" with no arguments gives
			// true, and setting "yes" with only the disable argument gives false.
			if (ArgsContainsString(args, BESUserAdminClient.ARGUACPATHENABLE) ||
				(!ArgsContainsString(args, BESUserAdminClient.ARGUACPATHDISABLE) &&
				(SettingsWrapper.Instance.UseUACPath != null && SettingsWrapper.Instance.UseUACPath.ToLower().Contains("yes"))))
			{
				useUACPath = true;
			}
			else
			{
				useUACPath = false;
			}
			useUACPathSet = true;
			return useUACPath;
		}

		public virtual string TranslatePath(string originalPath)
		{
			// If nothing was decided yet, the decision is made from the settings alone.
			if (!useUACPathSet) { SetUseUACPath(null); }
			if (!useUACPath) { return originalPath; }
			// Paths with a drive (":\") or a leading backslash stay unchanged. Only relative paths
			// are moved.
			if (originalPath.Contains(@":\") || originalPath.StartsWith(@"\"))
			{
				return originalPath;
			}

			string appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			// For example, "a.log" becomes the application data folder, then the subfolder
			// constant, then "a.log".
			string translatedPath = appDataFolder + BESUserAdminClient.BUALOGSAPPDATASUBFOLDER + originalPath;
			return translatedPath;
		}
	}
}
