/*
 * A readiness configuration for product upgrade codes; the constructor starts ProductUpgradeCodes
 * as an empty list, and the setter accepts any sequence.
 */
using System.Collections.Generic;
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.RelatedProducts.Configuration
{
    public class RelatedProductsConfiguration : IReadinessConfiguration
    {
        public RelatedProductsConfiguration()
        {
            ProductUpgradeCodes = new List<string>();
        }

        public IEnumerable<string> ProductUpgradeCodes { get; set; }
    }
}
