/*
 * Reads, writes and deletes string and DWORD registry values under HKEY_LOCAL_MACHINE and
 * HKEY_CURRENT_USER, addressed by backslash-separated key paths. Each public method picks a hive
 * and forwards to one private worker per operation. The workers find keys with
 * `GetRegistryKeyFromRegistryKey`, which returns null when a level is missing. Readers fall back
 * to a default for a missing key or value, but throw on a value of the wrong kind. Writers take
 * two flags that decide whether a missing key and value may be created and whether an existing
 * value may be overwritten. The single instance comes from `Instance`, whose setter lets another
 * object take its place.
 */
using System;
using Microsoft.Win32;

namespace VelneTro.BRK.BRKCommon
{
	internal class Registry
	{
		private static Registry instance;
		public static Registry Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Registry();
				}

				return instance;
			}
			set
			{
				instance = value;
			}
		}

		private Registry()
		{

		}

		/// <summary>
		/// Without a default, a missing key or value gives null.
		/// </summary>
		public virtual string GetLocalMachineKeyString(string key, string value)
		{
			return this.GetKeyString(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.LocalMachine), value, null);
		}

		public virtual string GetLocalMachineKeyString(string key, string value, string defaultValue)
		{
			return this.GetKeyString(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.LocalMachine), value, defaultValue);
		}

		public virtual string GetCurrentUserKeyString(string key, string value)
		{
			return this.GetKeyString(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.CurrentUser), value, null);
		}

		public virtual string GetCurrentUserKeyString(string key, string value, string defaultValue)
		{
			return this.GetKeyString(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.CurrentUser), value, defaultValue);
		}

		/// <summary>
		/// A missing key or a missing value both give the default. Only a value that exists with a
		/// non-string kind raises an error.
		/// </summary>
		private string GetKeyString(RegistryKey registryKey, string valueName, string defaultValue)
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			object objValue = registryKey.GetValue(valueName);
			if (objValue == null)
			{
				return defaultValue;
			}

			// The kind is checked only after presence, so absence never throws. An ExpandString or
			// DWORD stored under the name throws here instead of being converted.
			if (registryKey.GetValueKind(valueName) != RegistryValueKind.String)
			{
				throw new ApplicationException("Registry value '" + valueName + "'is not a string");
			}
			return (string)objValue;
		}

		/// <summary>
		/// Without a default, a missing key or value gives 0, the same result as a stored 0.
		/// </summary>
		public virtual int GetLocalMachineKeyInteger(string key, string value)
		{
			return this.GetKeyInteger(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.LocalMachine), value, 0);
		}

		public virtual int GetLocalMachineKeyInteger(string key, string value, int defaultValue)
		{
			return this.GetKeyInteger(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.LocalMachine), value, defaultValue);
		}

		public virtual int GetCurrentUserKeyInteger(string key, string value)
		{
			return this.GetKeyInteger(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.CurrentUser), value, 0);
		}

		public virtual int GetCurrentUserKeyInteger(string key, string value, int defaultValue)
		{
			return this.GetKeyInteger(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.CurrentUser), value, defaultValue);
		}

		private int GetKeyInteger(RegistryKey registryKey, string valueName, int defaultValue)
		{
			if (registryKey == null)
			{
				return defaultValue;
			}
			object objValue = registryKey.GetValue(valueName);
			if (objValue == null)
			{
				return defaultValue;
			}

			// After this check only a DWORD remains, and its value comes back as a boxed int, so
			// the cast below succeeds.
			if (registryKey.GetValueKind(valueName) != RegistryValueKind.DWord)
			{
				throw new ApplicationException("Registry value '" + valueName + "'is not an integer");
			}
			return (int)objValue;
		}


		public virtual bool DoesLocalMachineKeyContainValue(string key, string valueName)
		{
			return this.DoesKeyContainValue(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.LocalMachine), valueName);
		}

		public virtual bool DoesCurrentUserKeyContainValue(string key, string valueName)
		{
			return this.DoesKeyContainValue(this.GetRegistryKeyFromRegistryKey(key, Microsoft.Win32.Registry.CurrentUser), valueName);
		}

		private bool DoesKeyContainValue(RegistryKey registryKey, string valueName)
		{
			if (registryKey == null)
			{
				return false;
			}

			// Any value kind counts as present.
			return (registryKey.GetValue(valueName, null) != null);
		}


		/// <summary>
		/// Opens each level writable only for a write, so a read needs no write access to the key;
		/// empty segments from leading, trailing or doubled backslashes are skipped. Returns null as
		/// soon as any level is missing.
		/// </summary>
		private RegistryKey GetRegistryKeyFromRegistryKey(string keyToGet, RegistryKey keyToSearchIn, bool writable = false)
		{
			RegistryKey keySearched = keyToSearchIn;
			foreach (string nextKeyLevel in keyToGet.Split(new char[] { '\\' }))
			{
				if (nextKeyLevel.Length > 0)
				{
					keySearched = keySearched.OpenSubKey(nextKeyLevel, writable);
				}
				if (keySearched == null)
				{
					break;
				}
			}
			// An empty path, or one made only of backslashes, returns the hive root itself.
			return keySearched;
		}

		public virtual void UpdateLocalMachineString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, false, true);
		}

		public virtual void UpdateCurrentUserString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, false, true);
		}

		public virtual void CreateLocalMachineString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, true, false);
		}

		public virtual void CreateCurrentUserString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, true, false);
		}

		public virtual void CreateOrUpdateLocalMachineString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, true, true);
		}

		public virtual void CreateOrUpdateCurrentUserString(string key, string valueName, string value)
		{
			this.SetString(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, true, true);
		}

		/// <summary>
		/// The two flags decide the outcome. `Update` (false, true) needs both the key and the
		/// value to exist already. `Create` (true, false) builds missing keys and fails if the
		/// value exists. `CreateOrUpdate` (true, true) accepts either case.
		/// </summary>
		private void SetString(RegistryKey parentKey, string keyPath, string valueName, string value,
			bool allowCreationOfKeyAndValue, bool allowOverwritingExistingValue)
		{
			if (parentKey == null)
			{
				throw new ApplicationException("Invalid parentKey parameter.");
			}
			if (keyPath.Length < 1 || valueName.Length < 1)
			{
				throw new ApplicationException("Key path and value name are required to set a value.");
			}
			// The key is opened writable because `SetValue` below needs write access.
			RegistryKey registryKey = this.GetRegistryKeyFromRegistryKey(keyPath, parentKey, true);
			if (registryKey == null)
			{
				if (allowCreationOfKeyAndValue)
				{
					registryKey = this.CreateRegistryKeyFromRegistryKey(keyPath, parentKey);
				}
				else
				{
					throw new ApplicationException("Key path '" + keyPath + "' does not exist.");
				}
			}

			if (registryKey.GetValue(valueName, null) != null)
			{
				// Create-only calls stop here, so an existing value is never replaced.
				if(!allowOverwritingExistingValue)
				{
					throw new ApplicationException("Value '" + valueName + "' already exists for Key path '"
						+ keyPath + "'.");
				}
				// Overwriting is allowed only when the existing value already has the string kind,
				// so an update never changes a value's kind.
				if (registryKey.GetValueKind(valueName) != RegistryValueKind.String)
				{
					throw new ApplicationException("Value type is not a string for Key path '" + keyPath + "' and value name '" + valueName + "'.");
				}
			}
			else if (!allowCreationOfKeyAndValue)
			{
					// Update-only calls reach this when the key exists but the value does not. For
					// example, `UpdateCurrentUserString` on a missing value name throws here.
					throw new ApplicationException("Value '" + valueName + "' not found in Key path '"
						+ keyPath + "'.");
			}

			registryKey.SetValue(valueName, value, RegistryValueKind.String);
		}


		public virtual void UpdateLocalMachineInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, false, true);
		}

		public virtual void UpdateCurrentUserInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, false, true);
		}

		public virtual void CreateLocalMachineInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, true, false);
		}

		public virtual void CreateCurrentUserInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, true, false);
		}

		public virtual void CreateOrUpdateLocalMachineInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.LocalMachine, key, valueName, value, true, true);
		}

		public virtual void CreateOrUpdateCurrentUserInteger(string key, string valueName, int value)
		{
			this.SetInteger(Microsoft.Win32.Registry.CurrentUser, key, valueName, value, true, true);
		}

		/// <summary>
		/// Mirrors `SetString` with the same flag rules, but requires and writes the DWORD kind.
		/// </summary>
		private void SetInteger(RegistryKey parentKey, string keyPath, string valueName, int value,
			bool allowCreationOfKeyAndValue, bool allowOverwritingExistingValue)
		{
			if (parentKey == null)
			{
				throw new ApplicationException("Invalid parentKey parameter.");
			}
			if (keyPath.Length < 1 || valueName.Length < 1)
			{
				throw new ApplicationException("Key path and value name are required to set a value.");
			}
			RegistryKey registryKey = this.GetRegistryKeyFromRegistryKey(keyPath, parentKey, true);
			if (registryKey == null)
			{
				if (allowCreationOfKeyAndValue)
				{
					registryKey = this.CreateRegistryKeyFromRegistryKey(keyPath, parentKey);
				}
				else
				{
					throw new ApplicationException("Key path '" + keyPath + "' does not exist.");
				}
			}

			if (registryKey.GetValue(valueName, null) != null)
			{
				if(!allowOverwritingExistingValue)
				{
					throw new ApplicationException("Value '" + valueName + "' already exists for Key path '"
						+ keyPath + "'.");
				}
				if (registryKey.GetValueKind(valueName) != RegistryValueKind.DWord)
				{
					throw new ApplicationException("Value type is not an integer for Key path '" + keyPath + "' and value name '" + valueName + "'.");
				}
			}
			else if (!allowCreationOfKeyAndValue)
			{
					throw new ApplicationException("Value '" + valueName + "' not found in Key path '"
						+ keyPath + "'.");
			}

			registryKey.SetValue(valueName, value, RegistryValueKind.DWord);
		}

		/// <summary>
		/// Walks the path, opening each level writable and creating it if missing, and returns the
		/// deepest key. For "A\B", A is opened or created under the hive, then B under A. An empty
		/// segment after the first leaves `keyCreatedOrOpened` at the previous level, so doubled
		/// backslashes add no level.
		/// </summary>
		private RegistryKey CreateRegistryKeyFromRegistryKey(string keyToGet, RegistryKey keyToSearchIn)
		{
			RegistryKey keySearched = keyToSearchIn;
			RegistryKey keyCreatedOrOpened = null;
			foreach (string nextKeyLevel in keyToGet.Split(new char[] { '\\' }))
			{
				if (nextKeyLevel.Length > 0)
				{
					keyCreatedOrOpened = keySearched.OpenSubKey(nextKeyLevel, true);
				}
				if (keyCreatedOrOpened == null)
				{
					keyCreatedOrOpened = keySearched.CreateSubKey(nextKeyLevel);
				}
				keySearched = keyCreatedOrOpened;
			}
			return keySearched;
		}

		public virtual void DeleteLocalMachineKey(string keyPath)
		{
			this.DeleteKey(Microsoft.Win32.Registry.LocalMachine, keyPath);
		}

		public virtual void DeleteCurrentUserKey(string keyPath)
		{
			this.DeleteKey(Microsoft.Win32.Registry.CurrentUser, keyPath);
		}

		/// <summary>
		/// Null or empty paths and a missing parent are ignored quietly.
		/// </summary>
		private void DeleteKey(RegistryKey parentKey, string keyPath)
		{
			if(parentKey == null || keyPath == null || keyPath.Length < 1)
			{
				return;
			}
			
			string[] keyPathParts = keyPath.Split(new char[] { '\\' } );
			if (keyPathParts.Length >= 2)
			{
				// All segments but the last name the parent. For "Software\A\B", the parent is
				// "Software\A" and "B" is removed together with all its subkeys.
				string subKeyName = string.Join("\\", keyPathParts, 0, keyPathParts.Length - 1);
				parentKey = this.GetRegistryKeyFromRegistryKey(subKeyName, parentKey, true);
				if(parentKey == null)
				{
					return;
				}
			}
			parentKey.DeleteSubKeyTree(keyPathParts[keyPathParts.Length - 1]);
			parentKey.Close();
		}

		public virtual void DeleteLocalMachineValue(string keyPath, string valueName)
		{
			this.DeleteValue(Microsoft.Win32.Registry.LocalMachine, keyPath, valueName);
		}

		public virtual void DeleteCurrentUserValue(string keyPath, string valueName)
		{
			this.DeleteValue(Microsoft.Win32.Registry.CurrentUser, keyPath, valueName);
		}

		/// <summary>
		/// A null or empty key path deletes the value directly from the hive root.
		/// </summary>
		private void DeleteValue(RegistryKey parentKey, string keyPath, string valueName)
		{
			if(parentKey == null || valueName == null || valueName.Length < 1)
			{
				return;
			}
			

			if (keyPath != null && keyPath.Length > 0)
			{
				parentKey = this.GetRegistryKeyFromRegistryKey(keyPath, parentKey, true);
				if(parentKey == null)
				{
					return;
				}
			}
			// Passing false means a value that does not exist is ignored rather than raising an
			// error.
			parentKey.DeleteValue(valueName, false);
			parentKey.Close();
		}
	}
}
