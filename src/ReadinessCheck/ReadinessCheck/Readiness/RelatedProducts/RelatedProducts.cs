/*
 * Reports conflicting software, meaning installed related products and running processes that use
 * the license manager. Configure reads the list of upgrade codes from the injected configurator,
 * so it must run before Check. Check queries the product handler once per code and names every
 * installed product in an Error message. It then asks the process handler for license-manager
 * processes and, if any exist, adds their names and lowers the result to Warning. The final state
 * is assigned once, at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Readiness.RelatedProducts.Configuration;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.Tools.ProductHandler;
using Caliburn.Micro;

namespace ReadinessCheck.Readiness.RelatedProducts
{
    public partial class RelatedProducts : ReadinessBase
    {

        public RelatedProducts(
            [NotNull] IReadinessConfigurator<RelatedProducts> configurator,
            [NotNull] IProductHandler productHandler,
            ILoggingTool loggingTool,
            IEventAggregator eventAggregator,
            [NotNull] IProcessHandler processHandler) : base(loggingTool, eventAggregator)
        {
            if(configurator == null)

                throw new ArgumentNullException("configurator");
            if(productHandler == null)

                throw new ArgumentNullException("productHandler");
            if(processHandler == null)

                throw new ArgumentNullException("processHandler");
            this._processHandler = processHandler;
            this._productHandler = productHandler;
            this._configurator = configurator;
            this.ReadinessName = Localization.TP_ACTIONTEXT_SEARCHFORRELATED;
        }

        protected override void Configure()
        {
            // The base configuration runs first. A configuration of another type, or null, makes
            // the cast yield null and Configure throw.
            base.Configure();
            var relatedProductsConfiguration = this._configurator.GetConfiguration() as RelatedProductsConfiguration;
            if(relatedProductsConfiguration == null)

                throw new InvalidCastException("configuration");
            this._productCodes = relatedProductsConfiguration.ProductUpgradeCodes;
        }

        private List<ProductInformation> GenerateProductInformation()
        {
            var productInformation = new List<ProductInformation>();
            // Produces one ProductInformation per configured code, in configuration order, whether
            // installed or not; callers filter on IsInstalled.
            foreach (var productCode in _productCodes)
            {
                Logger.LogInfo("Searching for product with UpgradeCode " + productCode);
                productInformation.Add(_productHandler.GetProductInformationFor(productCode));
            }
            return productInformation;
        }

        private void LogInstalledProductInformation(IEnumerable<ProductInformation> productInformations)
        {
            foreach (var productInformation in productInformations.Where(pi => pi.IsInstalled))
            {
                Logger.LogInfo("Found " + productInformation.ProductName + " with version " + productInformation.VersionString);
            }
        }

        protected override void Check()
        {
            var readinessState = ReadinessState.Ready;
            var productInformation = GenerateProductInformation();
            if (productInformation.Any(pi => pi.IsInstalled))
            {
                LogInstalledProductInformation(productInformation);
                // Names are joined with a comma and a space, so installed products A and B give
                // "A, B", which is used in both the error and the info message.
                var installedProductNames = string.Join(", ", productInformation.Where(pi=> pi.IsInstalled).Select(p => p.ProductName).ToList());
                readinessState = ReadinessState.Error;
                AddErrorMessageElement(String.Format(CultureInfo.CurrentCulture, Localization.TP_RELATEDPRODUCT, installedProductNames));
                AddInfoMessageElement(String.Format(CultureInfo.CurrentCulture, Localization.TP_RELATEDPRODUCT_INFO, installedProductNames));
            }
            var processes = _processHandler.GetProcessesWhichUseTheLicenseManager().ToList();
            if (processes.Any())
            {
                // This is assigned after the product branch, so running processes turn an Error
                // from installed products into a Warning.
                readinessState = ReadinessState.Warning;
                // A newline separates the process message from any error text already added, such
                // as the product message above.
                if (ReadinessErrorMessage.Any())
                {
                    AddErrorMessageElement(Environment.NewLine);
                }
                AddErrorMessageElement(string.Format(CultureInfo.CurrentCulture, Localization.TP_LICMMC_USED_INFO, string.Join(", ", processes)));
            }
            ReadinessState = readinessState;
        }
    }
}
