/*
 * Update flow that adds nothing to ProductUpdateFlowBase. Its constructor forwards all five
 * arguments to the public base constructor, so the base creates the default strategy factory,
 * downloader and real file system and supplies every update step.
 */
using System;
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;

namespace Installer.Core.InstallerFlow.Update
{
    public class NormalProductUpdateFlow : ProductUpdateFlowBase
    {
        public NormalProductUpdateFlow(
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
