/*
 * A package of the bundle: its name, version and download address. A {Version} placeholder in the
 * address is replaced by the current Version, and the package's file name is the address's last
 * segment.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Installer.Core.XmlContracts.Products
{
    public abstract class ProductBase
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        public string DownloadUrl => Url.Replace("{Version}", Version);

        public string PackageFileName => Path.GetFileName(new Uri(DownloadUrl).LocalPath);
    }
}
