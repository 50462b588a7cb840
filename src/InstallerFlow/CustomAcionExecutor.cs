/*
 * Runs a product's pre- and post-install custom actions for one installer operation. The two
 * selector delegates given at construction pick which action arrays apply, and the operation
 * string is used only in log text. Both execute methods run actions in array order. They log and
 * move past any action that throws, and they stop before the next action once cancellation is
 * requested.
 */
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;

using System;
using System.Threading;

namespace Installer.Core.InstallerFlow
{
    public class CustomAcionExecutor
    {
        /// <summary>
        /// Used only in log messages, for example "Start executing 2 Pre-install custom actions for
        /// product Foo..." when the operation is "install".
        /// </summary>
        private readonly string _installerOperation;
        private readonly Func<Product, PreInstallCustomActionBase[]> _preActionSelector;
        private readonly Func<Product, PostInstallCustomActionBase[]> _postActionSelector;

        private ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Executes custom actions for a product
        /// </summary>
        /// <param name="installerOperation">Application subject: install, update, hard remove or uninstall</param>
        /// <param name="preActionSelector">Function to select pre-actions from product</param>
        /// <param name="postActionSelector">Function to select post-actions from product</param>
        /// <exception cref="System.ArgumentException"> </exception>
        /// <exception cref="System.ArgumentNullException"> </exception>
        public CustomAcionExecutor(string installerOperation, 
            Func<Product, PreInstallCustomActionBase[]> preActionSelector,
            Func<Product, PostInstallCustomActionBase[]> postActionSelector)
        {
            // The selectors are checked before the operation string, so when all three arguments
            // are invalid, the ArgumentNullException for preActionSelector is thrown first.
            if (preActionSelector == null)
                throw new ArgumentNullException("preActionSelector");

            if (postActionSelector == null) 
                throw new ArgumentNullException("postActionSelector");

            if (string.IsNullOrEmpty(installerOperation))
                throw new ArgumentException("Value cannot be null or empty.", "installerOperation");

            _installerOperation = installerOperation;
            _preActionSelector = preActionSelector;
            _postActionSelector = postActionSelector;
        }
        /// <summary>
        /// Launches product pre-actions
        /// </summary>
        /// <param name="product">Product, which pre-actions are going to be launched</param>
        /// <param name="ct">Cancelletion Token. Types of stepsActions will be finished when cancelletion token is set.</param>
        public void ExecutePreActions(Product product, CancellationToken ct)
        {
            // The selector runs on every call, so the actions follow the product passed in now
            // rather than one stored at construction.
            PreInstallCustomActionBase[] preActions = _preActionSelector(product);
            
            _logger.Info(string.Format("Start executing {0} Pre-{1} custom actions for product {2}...", preActions.Length, _installerOperation, product.Name));

            foreach (PreInstallCustomActionBase action in preActions)
            {
                // Cancellation is checked only between actions: an Execute already running is
                // never interrupted, and the early return skips the closing summary log.
                if (ct.IsCancellationRequested)
                {
                    _logger.Info(string.Format("{0} canceled. Executing Pre-{1} custom actions will be terminated.", _installerOperation, _installerOperation));
                    return;
                }

                // Each failure is logged and swallowed so the remaining actions still run; a
                // failing action never makes this method throw.
                try
                {
                    _logger.Info(string.Format("{0} Starting...", action));
                    action.Execute(product);
                    _logger.Info(string.Format("{0} Successfully finished.", action));
                }
                catch (Exception e)
                {
                    _logger.Error(e, string.Format("{0} Failed to execute.", action));
                }
            }

            // The count here is the full array length, which includes any actions that failed
            // above.
            _logger.Info(string.Format("Successfully executed all {0} Pre-{1} custom actions for product {2}.", preActions.Length, _installerOperation, product.Name));
        }

        /// <summary>
        /// Launches product post-actions
        /// </summary>
        /// <param name="postActionResult">
        /// Result of a product installation. 
        /// </param>
        /// <param name="ct">Cancelletion Token. Types of stepsActions will be finished when cancelletion token is set.</param>
        public void ExecutePostActions(WebInstallResult<Product> postActionResult, CancellationToken ct)
        {
            // Post-actions receive the whole install result rather than just the product, so they
            // can act on how the install step went.
            var product = postActionResult.Product;
            PostInstallCustomActionBase[] postActions = _postActionSelector(product);
            
            _logger.Info(string.Format("Start executing {0} Post-{1} custom actions for product {2}...", postActions.Length, _installerOperation, product.Name));

            // Uses the same order, cancellation check and error handling as ExecutePreActions.
            foreach (PostInstallCustomActionBase action in postActions)
            {
                if (ct.IsCancellationRequested)
                {
                    _logger.Info(string.Format("{0} canceled. Executing Post-{1} custom actions will be terminated.", _installerOperation, _installerOperation));
                    return;
                }

                try
                {
                    _logger.Info(string.Format("{0} Starting...", action));
                    action.Execute(postActionResult);
                    _logger.Info(string.Format("{0} Successfully finished.", action));
                }
                catch (Exception e)
                {
                    _logger.Error(e, string.Format("{0} Failed to execute.", action));
                }
            }

            _logger.Info(string.Format("Successfully executed all {0} Post-{1} custom actions for product {2}.", postActions.Length, _installerOperation, product.Name));
        }
    }
}
