/*
 * Gives the related-products check a fresh configuration on each call, listing three product
 * upgrade codes to look for.
 */
using System.Collections.Generic;
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.RelatedProducts.Configuration
{

    public class RelatedProductsConfigurator : IReadinessConfigurator<RelatedProducts>
    {

        public IReadinessConfiguration GetConfiguration()
        {
            // The order here is the order in which products are looked up and logged.
            var productUpgradeCodes = new List<string>
            {
                RelatedProductsUpgradeCodes.CorporateServer,
                RelatedProductsUpgradeCodes.PersonalPrintingX64,
                RelatedProductsUpgradeCodes.RDPEnginex64
            };
            return new RelatedProductsConfiguration()
            {
                ProductUpgradeCodes = productUpgradeCodes
            };
        }

    }

}
