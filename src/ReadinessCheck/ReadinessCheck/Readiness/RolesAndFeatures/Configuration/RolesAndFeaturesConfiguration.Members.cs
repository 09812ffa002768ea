using System.Collections.Generic;

namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public partial class RolesAndFeaturesConfiguration
    {
        /// <summary>
        /// One check per role or feature, for RolesAndFeatureReadiness to take as its children.
        /// </summary>
        public List<ReadinessBase> rolesAndFeatures { get; set; }
    }
}
