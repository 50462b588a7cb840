/*
 * The affid given on the command line with /affid.
 */
using Installer.Core.InstallerConfiguration;

namespace Installer.Core.Affid
{
    public class PPIAffidProvider : IAffidProvider
    {
        private readonly IInstallerStartupArgs _args;

        public PPIAffidProvider(IInstallerStartupArgs args)
        {
            _args = args;
        }

        public AffidInfo GetAffid()
        {
            return new AffidInfo(_args.Affid);
        }
    }
}
