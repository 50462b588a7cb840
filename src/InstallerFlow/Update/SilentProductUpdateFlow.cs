/*
 * A second update flow with the same behaviour as the normal one. It forwards its arguments to the
 * public base constructor, so CanRunFlow, the path migrations and the whole update sequence come
 * from ProductUpdateFlowBase.
 */
using System;
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;

namespace Installer.Core.InstallerFlow.Update
{
    public class SilentProductUpdateFlow : ProductUpdateFlowBase
    {
        public SilentProductUpdateFlow(
            string productName,
            Version versionToUpdate,
            IBundleProvider bundleProvider,
            IStatReporter statReporter,
            IConfigurationManager configurationManager)
            : base(
                  productName,
                  versionToUpdate,
                  bundleProvider,
                  statReporter,
                  configurationManager)
        {
        }
    }
}
