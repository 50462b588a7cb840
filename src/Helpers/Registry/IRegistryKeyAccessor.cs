/*
 * Operations on one registry key and access to its values.
 */
namespace Installer.Core.Helpers.Registry
{
	public interface IRegistryKeyAccessor
	{
		IRegistryValueAccessor GetValueAccessor(string valueName);
		void DeleteKey();
		void CopyKeyTo(string keyPath);
	}
}
