using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Collections;

namespace VelneTro.BRK.BRKCommon
{
	/// <summary>
	/// A collection used to obtain ambient arguments passed to the application.
	///  It checks for arguments of the form: 
	///   -param=value 
	///   /param=value 
	///   param=value 
	///   -param="value" 
	///   /param="value" 
	///   param="value" 
	///   -param 
	/// </summary>
	internal class ArgumentsCollection
	{
		private readonly StringDictionary parameters;

		public ArgumentsCollection(string[] args)
		{
			parameters = new StringDictionary();
			// Splits off a leading "-", "--" or "/" and the first "="; at most 3 parts, so later
			// "=" stay in the value.
			Regex splitRegex = new Regex("^-{1,2}|^/|=", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			// Removes one optional quote at each end, e.g. "\"a b\"" becomes "a b".
			Regex RemoveQuotesRegex = new Regex("^['\"]?(.*?)['\"]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			string Param = null;
			foreach (string rawArg in args)
			{
				string[] Parts = splitRegex.Split(rawArg, 3);
				// A "name=value" token has no leading "-" or "/", so it is split as "-name=value"
				// to keep its name.
				if (Parts.Length > 1 && Parts[0].Length > 0)
				{
					Parts = splitRegex.Split("-" + rawArg, 3);
				}
				switch (Parts.Length)
				{
					// A bare word is the value of the preceding flag; with no pending flag it is
					// ignored.
					case 1:
						if (Param != null)
						{
							// The first occurrence of a name wins; later duplicates are dropped.
							if (!parameters.ContainsKey(Param))
							{
								Parts[0] = RemoveQuotesRegex.Replace(Parts[0], "$1");
								parameters.Add(Param, Parts[0]);
							}
							Param = null;
						}
						break;
					// A "-name" token: any still pending flag becomes "true", and this one waits
					// for a value.
					case 2:
						if (Param != null && !parameters.ContainsKey(Param))
						{
							parameters.Add(Param, "true");
						}
						Param = Parts[1];
						break;
					// A "-name=value" token, e.g. "-server=host" stores server = host at once.
					case 3:
						if (Param != null && !parameters.ContainsKey(Param))
						{
							parameters.Add(Param, "true");
						}

						Param = Parts[1];                        
						if (!parameters.ContainsKey(Param))
						{
							Parts[2] = RemoveQuotesRegex.Replace(Parts[2], "$1");
							parameters.Add(Param, Parts[2]);
						}
						Param = null;
						break;
				}
			}
			// A flag left pending at the end gets "true".
			if (Param != null && !parameters.ContainsKey(Param))
			{
				parameters.Add(Param, "true");
			}
		}

		public Boolean ContainsKey(String key)
		{
			return parameters.ContainsKey(key);
		}

		public String this[String param]
		{
			get
			{
				// StringDictionary keys are lowercased, so lookups ignore case; a missing name
				// returns null.
				return parameters[param];
			}
		}

		public Int32 Count
		{
			get
			{
				return parameters.Count;
			}
		}

		public ICollection Keys
		{
			get
			{
				return parameters.Keys;
			}
		}
	}
}
