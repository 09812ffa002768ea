/*
 * Keeps the configurator protected so derived checks can reach it too.
 */
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures
{
    public partial class RolesAndFeatureReadiness
    {
        protected readonly IReadinessConfigurator<RolesAndFeatureReadiness> _configurator;
    }
}
