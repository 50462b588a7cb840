/*
 * The merged installer settings and the folder each product was installed into.
 */
using System.Collections.Generic;

namespace Installer.Core.InstallerConfiguration
{
    public interface IInstallerConfiguration
    {
        string Affid { get; }
        string MainProductId { get; }
        string BundleId { get; }
        string ReferalId { get; }
        string CompId { get; }
        string TrialPolicy { get; }
        string DefaultBrowser { get; }
        bool IsUpdate { get; }
        Dictionary<string, string> InstalledProductPathes { get; }
    }
}
