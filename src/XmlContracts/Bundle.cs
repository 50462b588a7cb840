/*
 * The root of bundle.xml: the bundle's id and affid and the products it installs.
 */
using System.Xml.Serialization;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.XmlContracts
{
    [XmlRoot("Bundle")]
    public class Bundle
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Affid { get; set; }

        [XmlArray("Products")]
        [XmlArrayItem("Product")]
        public Product[] Products { get; set; }
    }
}
