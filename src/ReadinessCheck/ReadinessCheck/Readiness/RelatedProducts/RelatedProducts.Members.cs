using System.Collections.Generic;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RelatedProducts
{
    public partial class RelatedProducts
    {
        private readonly IReadinessConfigurator<RelatedProducts> _configurator;

        private readonly IProductHandler _productHandler;

        private readonly IProcessHandler _processHandler;

        /// <summary>
        /// Upgrade codes of the conflicting products, set by Configure.
        /// </summary>
        private IEnumerable<string> _productCodes;
    }
}
