/*
 * A readiness configuration whose constructor sets rolesAndFeatures to an empty List of
 * ReadinessBase, ready for checks to be added.
 */
using System.Collections.Generic;
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public partial class RolesAndFeaturesConfiguration : IReadinessConfiguration
    {
        public RolesAndFeaturesConfiguration()
        {
            rolesAndFeatures = new List<ReadinessBase>();
        }
    }
}
