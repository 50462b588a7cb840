/*
 * Finds the affiliate id from one source.
 */
namespace Installer.Core.Affid
{
    public interface IAffidProvider
    {
        AffidInfo GetAffid();
    }
}
