/*
 * Reads, writes and deletes one named registry value.
 */
namespace Installer.Core.Helpers.Registry
{
	public interface IRegistryValueAccessor
	{
		void Set<T>(T value);
		T Get<T>(T defaultValue = default(T));
		void DeleteValue();
	}
}
