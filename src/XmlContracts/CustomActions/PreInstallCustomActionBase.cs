/*
 * A custom action run for a product before it is installed or updated.
 */
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions
{
    public abstract class PreInstallCustomActionBase
    {
        public abstract void Execute(Product product);
    }
}
