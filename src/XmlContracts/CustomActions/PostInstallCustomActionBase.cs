/*
 * A custom action run with the result of a product's install or update.
 */
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions
{
    public abstract class PostInstallCustomActionBase
    {
        public abstract void Execute(WebInstallResult<Product> installResult);
    }
}
