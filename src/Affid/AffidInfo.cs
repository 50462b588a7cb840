/*
 * An affiliate id as a provider found it; an empty Value means none was found.
 */
namespace Installer.Core.Affid
{
    public class AffidInfo
    {
        public AffidInfo(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; }
    }
}
