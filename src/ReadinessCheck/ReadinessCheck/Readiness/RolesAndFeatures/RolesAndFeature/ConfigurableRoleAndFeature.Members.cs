using System;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature
{
    public partial class ConfigurableRoleAndFeature
    {
        private readonly IProcessHandler _processGenerator;

        private String _roleAndFeatureName;

        /// <summary>
        /// Name the state query asks for, e.g. "Web-Server".
        /// </summary>
        public String RoleAndFeatureCheckName { get; set; }

        public String RoleAndFeatureCheckArgument { get; set; }

        /// <summary>
        /// DISM argument that installs it, e.g. "/FeatureName:IIS-WebServerRole".
        /// </summary>
        public String RoleAndFeatureInstallName { get; set; }

        /// <summary>
        /// Put before the install name, e.g. "/All ".
        /// </summary>
        public String RoleAndFeatureInstallArgument { get; set; }
    }
}
