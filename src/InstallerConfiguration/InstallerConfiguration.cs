/*
 * Holds the merged installer settings and per-product install folders; the parameterless
 * constructor is the one used when ConfigurationManager deserializes the saved file, and the full
 * constructor validates the required identifiers.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.InstallerConfiguration
{
    public class InstallerConfiguration : IInstallerConfiguration
    {
        public string Affid { get; set; }
        public string MainProductId { get; }
        public string BundleId { get; }
        public string ReferalId { get; }
        public string CompId { get; }
        public string TrialPolicy { get; }
        public string DefaultBrowser { get; }
        public bool IsUpdate { get; }
        public Dictionary<string, string> InstalledProductPathes { get; set; }

        /// <summary>
        /// Guarantees an empty, non-null folder map even when nothing else sets the property.
        /// </summary>
        public InstallerConfiguration()
        {
            InstalledProductPathes = new Dictionary<string, string>();
        }

        public InstallerConfiguration(string affid, string bundleId, string referalId, string mainProductId,
            string compId, Dictionary<string, string> installedPathes, string trialPolicy, string defaultBrowser, bool isUpdate) : this()
        {
            // referalId may be empty but not null, while affid, bundleId, mainProductId and compId
            // must be non-empty; trialPolicy, defaultBrowser and installedPathes are stored
            // unchecked.
            if (referalId == null)
            {
                throw new ArgumentNullException(nameof(referalId));
            }
            if (String.IsNullOrEmpty(affid))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(affid));
            }
            if (String.IsNullOrEmpty(bundleId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(bundleId));
            }
            if (String.IsNullOrEmpty(mainProductId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(mainProductId));
            }
            if (String.IsNullOrEmpty(compId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(compId));
            }

            Affid = affid;
            BundleId = bundleId;
            ReferalId = referalId;
            MainProductId = mainProductId;
            CompId = compId;
            // This replaces the empty map created by this(), so the caller's dictionary instance
            // is the one ConfigurationManager later edits and saves.
            InstalledProductPathes = installedPathes;
            TrialPolicy = trialPolicy;
            DefaultBrowser = defaultBrowser;
            IsUpdate = isUpdate;
        }
    }
}
