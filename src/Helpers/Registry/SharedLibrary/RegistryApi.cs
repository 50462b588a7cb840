/*
 * Performs registry operations addressed by a full path string such as
 * HKEY_CURRENT_USER\Software\Name. Every public method splits the path into a root hive and a
 * subkey through GetBaseKeyFromKeyName, opens or creates the subkey, and disposes both keys before
 * returning.
 */
using System;
using System.Security;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry.SharedLibrary
{
	public static class RegistryApi
	{
		public static void CreateSubKey(string key)
		{
			string subKeyName;
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			using (baseKey.CreateSubKey(subKeyName))
			{
			}
		}

		public static void DeleteKey(string key)
		{
			string subKeyName;
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			using (var registryKey = baseKey.OpenSubKey(subKeyName, false))
			{
				// Does nothing when the subkey is absent; RegistryKey.DeleteSubKey throws if the
				// subkey still has subkeys of its own.
				if (registryKey != null)
					baseKey.DeleteSubKey(subKeyName);
			}
		}

		public static void SetValue(string key, string valueName, object value)
		{
			string subKeyName;
			// CreateSubKey creates the whole path if it is missing, so writing a value never needs
			// the key to exist first.
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			using (var registryKey = baseKey.CreateSubKey(subKeyName))
			{
				if (registryKey == null)
					return;
				registryKey.SetValue(valueName, value);
			}
		}

		public static void DeleteValue(string key, string valueName)
		{
			string subKeyName;
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			using (var registryKey = baseKey.OpenSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue))
			{
				// A missing key is skipped, but DeleteValue throws when the key exists and the
				// value does not.
				if (registryKey == null)
					return;
				registryKey.DeleteValue(valueName);
			}
		}

		public static void DeleteTree(string key)
		{
			string subKeyName;
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			{
				// The single-argument DeleteSubKeyTree throws ArgumentException when the subkey
				// does not exist.
				baseKey.DeleteSubKeyTree(subKeyName);
			}
		}

		public static object GetValue(string key, string valueName)
		{
			string subKeyName;
			using (var baseKey = GetBaseKeyFromKeyName(key, out subKeyName))
			using (var registryKey = baseKey.OpenSubKey(subKeyName, false))
			{
				return registryKey?.GetValue(valueName);
			}
		}

		[SecurityCritical]
		private static RegistryKey GetBaseKeyFromKeyName(string keyName, out string subKeyName)
		{
			if (keyName == null)
				throw new ArgumentNullException("keyName");

			const RegexOptions options = RegexOptions.Compiled | RegexOptions.CultureInvariant;
			// Splits at the first single or doubled backslash: HKEY_CURRENT_USER\Software\Name
			// gives the root HKEY_CURRENT_USER and the subkey Software\Name.
			var regex = new Regex(@"(\w*)(\\\\|\\)(.*)", options);

			if (!regex.IsMatch(keyName))
				throw new ArgumentException("Invalid registry key format.", "keyName");

			var mc = regex.Match(keyName).Groups;

			var actualBaseName = mc[1].Value;
			subKeyName = mc[3].Value;

			RegistryKey baseKey;
			// Only the six listed hive names are accepted; any other root name throws
			// NotImplementedException.
			switch (actualBaseName)
			{
				case "HKEY_CURRENT_USER":
					baseKey = Microsoft.Win32.Registry.CurrentUser;
					break;

				case "HKEY_LOCAL_MACHINE":
					baseKey = Microsoft.Win32.Registry.LocalMachine;
					break;

				case "HKEY_CLASSES_ROOT":
					baseKey = Microsoft.Win32.Registry.ClassesRoot;
					break;

				case "HKEY_USERS":
					baseKey = Microsoft.Win32.Registry.Users;
					break;

				case "HKEY_PERFORMANCE_DATA":
					baseKey = Microsoft.Win32.Registry.PerformanceData;
					break;

				case "HKEY_CURRENT_CONFIG":
					baseKey = Microsoft.Win32.Registry.CurrentConfig;
					break;

				case "HKEY_DYN_DATA":
					throw new NotImplementedException();

				default:
					throw new NotImplementedException();
			}
			return baseKey;
		}
	}
}
