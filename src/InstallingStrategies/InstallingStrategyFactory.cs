/*
 * Picks the strategy by the package's extension; Windows Installer packages (.msi) are the only
 * kind.
 */
using System;
using System.IO;

namespace Installer.Core.InstallingStrategies
{
    public class InstallingStrategyFactory : IInstallingStrategyFactory
    {
        public IInstallingStrategy GetStrategy(string packagePath)
        {
            if (string.Equals(Path.GetExtension(packagePath), ".msi", StringComparison.OrdinalIgnoreCase))
                return new MsiInstallingStrategy();

            throw new NotSupportedException($"No installing strategy for {packagePath}.");
        }
    }
}
