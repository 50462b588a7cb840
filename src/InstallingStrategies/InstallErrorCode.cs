/*
 * The outcomes of installing or removing a package, with their Windows Installer codes.
 */
namespace Installer.Core.InstallingStrategies
{
    public enum InstallErrorCode
    {
        Success = 0,
        Cancelled = 1602,
        Failed = 1603,
        RebootRequired = 3010
    }
}
