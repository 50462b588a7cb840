/*
 * The affid saved in config.json by an earlier run; empty when there is no such file.
 */
using System;
using System.IO;
using Exceptionless.Json;
using Installer.Core.Helpers;

namespace Installer.Core.Affid
{
    public class AffidFromConfigurationFileProvider : IAffidProvider
    {
        public AffidInfo GetAffid()
        {
            var path = Environment.ExpandEnvironmentVariables(ApplicationPathes.InstallerCurrentConfigPath);
            if (!File.Exists(path))
                return new AffidInfo(string.Empty);

            var configuration = JsonConvert.DeserializeObject<InstallerConfiguration.InstallerConfiguration>(File.ReadAllText(path));
            return new AffidInfo(configuration?.Affid);
        }
    }
}
