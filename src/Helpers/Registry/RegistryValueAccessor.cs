/*
 * Reads, writes and deletes one named value under a given registry key. Access goes through a
 * per-instance lock, and the accessor owns the key, which Dispose closes.
 */
using System;
using Microsoft.Win32;

namespace Installer.Core.Helpers.Registry
{
	public class RegistryValueAccessor : IRegistryValueAccessor, IDisposable
	{
		private readonly RegistryKey _regKey;
		private readonly string _regValueName;
		private readonly object _sync = new object();

		public RegistryValueAccessor(RegistryKey regKey, string regValue)
		{
			if (regKey == null)
				throw new ArgumentNullException("regKey");
			if (string.IsNullOrEmpty(regValue))
				throw new ArgumentException("Value cannot be null or empty.", "regValue");

			_regKey = regKey;
			_regValueName = regValue;
		}

		public RegistryValueAccessor(RegistryKey baseKey, string regKey, string regValue)
		{
			if (baseKey == null)
				throw new ArgumentNullException("baseKey");
			if (string.IsNullOrEmpty(regKey))
				throw new ArgumentException("Value cannot be null or empty.", "regKey");
			if (string.IsNullOrEmpty(regValue))
				throw new ArgumentException("Value cannot be null or empty.", "regValue");

			_regKey = baseKey.CreateSubKey(regKey);
			_regValueName = regValue;
		}

		public virtual void Set<T>(T value)
		{
			lock (_sync)
			{
				// Registry.SetValue works from the key's full name and creates the key if it is
				// missing; the value kind follows the runtime type of value.
				Microsoft.Win32.Registry.SetValue(_regKey.Name, _regValueName, value);
			}
		}

		public virtual T Get<T>(T defaultValue = default(T))
		{
			lock (_sync)
			{
				var result = defaultValue;
				// Registry.GetValue returns null when the key is absent, and returns the default
				// when only the value is absent.
				var value = Microsoft.Win32.Registry.GetValue(_regKey.Name, _regValueName, defaultValue);
				if (value != null)
				{
					try
					{
						// Example: a stored string 5 read as Get<int>() gives 5; a stored abc
						// fails conversion and gives the default instead.
						result = (T)Convert.ChangeType(value, typeof(T));
					}
					catch (Exception)
					{
						return result;
					}
				}
				return result;
			}
		}

		public virtual void DeleteValue()
		{
			lock (_sync)
			{
				_regKey.DeleteValue(_regValueName);
			}
		}

		public void Dispose()
		{
			_regKey?.Dispose();
		}
	}
}
