/*
 * Exposes registry key operations through IRegistryKeyAccessor and hands out value accessors tied
 * to the held key.
 */
using System;
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
	internal class RegistryKeyAccessor : IRegistryKeyAccessor
	{
		private readonly RegistryKey _key;

		public RegistryKeyAccessor(RegistryKey key)
		{
			_key = key;
		}

		public IRegistryValueAccessor GetValueAccessor(string valueName)
		{
			// Each call creates a new accessor, which checks its key and value name.
			return new RegistryValueAccessor(_key, valueName);
		}

		public void DeleteKey()
		{
			throw new NotImplementedException();
		}

		public void CopyKeyTo(string keyPath)
		{
		}
	}
}
