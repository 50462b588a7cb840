/*
 * Post-action that opens a URL in the browser.
 */
using System.Xml.Serialization;
using Installer.Core.Helpers;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions
{
    /// <summary>
    /// Product deserializes OpenUrlAction elements into PostInstallActions and PostUpdateActions.
    /// Url comes from the element's attribute.
    /// </summary>
    public class OpenUrlAction : PostInstallCustomActionBase
    {
        [XmlAttribute]
        public string Url { get; set; }

        /// <summary>
        /// The install result is not read, so the same Url opens whatever the outcome or product.
        /// </summary>
        public override void Execute(WebInstallResult<Product> installResult)
        {
            new BrowserLauncher().Launch(Url);
        }
    }
}
