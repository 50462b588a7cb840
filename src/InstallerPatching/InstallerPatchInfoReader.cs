/*
 * Reads the patch info that the download server appends to the executable as
 * <PatchInfo Affid="..." ReferalId="..." />; the last such element counts, and a file without one
 * gives null.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Installer.Core.InstallerPatching
{
    public static class InstallerPatchInfoReader
    {
        private const string ElementStart = "<PatchInfo ";

        public static InstallerPatchInfo? ReadFromFile(string exePath)
        {
            var text = Encoding.UTF8.GetString(File.ReadAllBytes(exePath));
            var start = text.LastIndexOf(ElementStart);
            var end = start < 0 ? -1 : text.IndexOf("/>", start);
            if (end < 0)
                return null;

            var element = XElement.Parse(text.Substring(start, end + 2 - start));
            return new InstallerPatchInfo((string)element.Attribute("Affid"), (string)element.Attribute("ReferalId"));
        }
    }
}
