/*
 * Copies a registry key's values, with their kinds, and all of its subkeys recursively into
 * another key.
 */
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
	public static class RegistryKeyExt
	{
		public static void CopyTo(this RegistryKey src, RegistryKey dst)
		{
			foreach (var valueName in src.GetValueNames())
				dst.SetValue(valueName, src.GetValue(valueName), src.GetValueKind(valueName));

			foreach (var subKeyName in src.GetSubKeyNames())
			{
				using (var subKey = src.OpenSubKey(subKeyName, false))
				{
					// CreateSubKey also opens an existing subkey, so copied values overwrite
					// same-named values already there.
					using (var newKey = dst.CreateSubKey(subKeyName))
						subKey.CopyTo(newKey);
				}
			}
		}
	}
}
