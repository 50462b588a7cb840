/*
 * Reads a bundle from an XML file once and hands out that same Bundle object on every call, so
 * changes made to it are the ones saved.
 */
using System.IO;
using System.Xml.Serialization;
using Installer.Core.XmlContracts;

namespace Installer.Core.BundleProviders
{
    public class LocalXmlBundleProvider : IBundleProvider
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Bundle));
        private readonly string _path;
        private Bundle _bundle;

        public LocalXmlBundleProvider(string path)
        {
            _path = path;
        }

        public Bundle GetBundle()
        {
            if (_bundle == null)
            {
                using (var stream = File.OpenRead(_path))
                {
                    _bundle = (Bundle)Serializer.Deserialize(stream);
                }
            }
            return _bundle;
        }

        public void UpdateBundle(Bundle bundle)
        {
            _bundle = bundle;
        }

        public void SaveBundleTo(string path)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, GetBundle());
            }
        }
    }
}
