/*
 * Holds a process handler offering role and feature query and install.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures
{
    public partial class RolesAndFeatureReadiness2008R2
    {
        private readonly IProcessHandler _processGenerator;
    }
}
