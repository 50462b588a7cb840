/*
 * Gives the installing strategy for a package file.
 */
namespace Installer.Core.InstallingStrategies
{
    public interface IInstallingStrategyFactory
    {
        IInstallingStrategy GetStrategy(string packagePath);
    }
}
