/*
 * Pre-action that writes a registry value, creating its key; Key is a full path such as
 * HKEY_CURRENT_USER\Software\Name.
 */
using System.Xml.Serialization;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts.CustomActions
{
    public class RegistryValueAction : PreInstallCustomActionBase
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        public override void Execute(Product product)
        {
            RegistryApi.SetValue(Key, Name, Value);
        }
    }
}
