/*
 * A product of the bundle with its custom actions for install and update. The critical product is
 * the bundle's main product.
 */
using System.Xml.Serialization;
using Installer.Core.XmlContracts.CustomActions;

namespace Installer.Core.XmlContracts.Products
{
    /// <summary>
    /// Each action array names one element type for the serializer: RegistryValueAction for the
    /// pre-install and pre-update lists, OpenUrlAction for the post-install and post-update lists.
    /// Those are the only custom actions this class can load.
    /// </summary>
    public class Product : ProductBase
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public bool IsCritical { get; set; }

        [XmlAttribute]
        public string TrialPolicy { get; set; }

        /// <summary>
        /// The arrays start empty, so a bundle without an action list leaves an empty array rather
        /// than null, and callers can loop over the actions without a null check.
        /// </summary>
        [XmlArrayItem(typeof(RegistryValueAction))]
        public PreInstallCustomActionBase[] PreInstallActions { get; set; } = new PreInstallCustomActionBase[0];

        [XmlArrayItem(typeof(OpenUrlAction))]
        public PostInstallCustomActionBase[] PostInstallActions { get; set; } = new PostInstallCustomActionBase[0];

        [XmlArrayItem(typeof(RegistryValueAction))]
        public PreInstallCustomActionBase[] PreUpdateActions { get; set; } = new PreInstallCustomActionBase[0];

        [XmlArrayItem(typeof(OpenUrlAction))]
        public PostInstallCustomActionBase[] PostUpdateActions { get; set; } = new PostInstallCustomActionBase[0];
    }
}
