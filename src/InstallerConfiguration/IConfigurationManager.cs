/*
 * Builds the installer configuration and keeps the installed folder of each product.
 */
namespace Installer.Core.InstallerConfiguration
{
    public interface IConfigurationManager
    {
        void AddInstalledProductPath(string productName, string installResultInstallFolderPath);
        string GetInstalledProductPath(string productName);
        void RemoveInstalledProductPath(string productName);
        IInstallerConfiguration GetConfigurationInfo();
    }
}
