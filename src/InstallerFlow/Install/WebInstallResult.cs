/*
 * Carries the outcome of a web install: an error code, the path of the setup that was run, the
 * folder installed into and the product. Create is the checked way to build one, while the public
 * setters apply no checks.
 */
using Installer.Core.InstallingStrategies;
using Installer.Core.XmlContracts.Products;
using System;

namespace Installer.Core.InstallerFlow.Install
{
    public class WebInstallResult<T> where T : ProductBase
    {
        public InstallErrorCode InstallErrorCode { get; set; }

        public string OriginInstallerPath { get; set; }

        public string InstallFolderPath { get; set; }

        public T Product { get; set; }

        public static WebInstallResult<T> Create(InstallErrorCode errorCode, string installerPath, string installFolderPath, T product)
        {
            if (installerPath == null) throw new ArgumentNullException(nameof(installerPath));
            // IsDefined rejects any integer cast to InstallErrorCode that has no named member.
            // Only installerPath must be non-null; installFolderPath and product may be null.
            if (!Enum.IsDefined(typeof(InstallErrorCode), errorCode))
            {
                throw new ArgumentOutOfRangeException(nameof(errorCode), "Value should be defined in the InstallErrorCode enum.");
            }

            return new WebInstallResult<T>()
            {
                InstallErrorCode = errorCode,
                OriginInstallerPath = installerPath,
                InstallFolderPath = installFolderPath,
                Product = product
            };
        }
    }
}
