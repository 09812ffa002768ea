/*
 * Specializes the configurable role-and-feature check so that installing only validates the two
 * configured names and then marks the item ready, without starting any process itself.
 */
using System;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature
{
    public class ConfigurableRoleAndFeature2008R2 : ConfigurableRoleAndFeature
    {
        /// <summary>
        /// All three dependencies go straight to the base class, and this type keeps no state of
        /// its own.
        /// </summary>
        public ConfigurableRoleAndFeature2008R2([NotNull] ILoggingTool loggingTool, [NotNull] IEventAggregator eventAggregator,
            [NotNull] IProcessHandler processGenerator)
            : base(loggingTool, eventAggregator, processGenerator)
        {
        }

        /// <summary>
        /// If either name is null or empty, ArgumentNullException is thrown before ReadinessState
        /// is set, so the state keeps its prior value on failure.
        /// </summary>
        protected override void InstallImplementation()
        {
            if (string.IsNullOrEmpty(RoleAndFeatureName))
            {
                throw new ArgumentNullException("_roleAndFeatureName");
            }

            if (string.IsNullOrEmpty(RoleAndFeatureInstallName))
            {
                throw new ArgumentNullException("RoleAndFeatureInstallName");
            }

            ReadinessState = ReadinessState.Ready;
        }
    }
}
