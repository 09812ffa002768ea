/*
 * Groups configured role and feature checks as children under one node whose own state is always
 * set to Ready. Its combined result therefore comes from the children, and a summary message is
 * added when they warn or fail.
 */
using System;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Readiness.RolesAndFeatures.Configuration;
using ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures
  
{
    public partial class RolesAndFeatureReadiness : ReadinessBaseInstallDecorator
    {
        public RolesAndFeatureReadiness([NotNull]IReadinessConfigurator<RolesAndFeatureReadiness> configurator,
           [NotNull]ILoggingTool loggingTool,
           [NotNull]IMachineInformation machineInformation,
           IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            if (configurator == null) throw new ArgumentNullException("configurator");
            if (machineInformation == null) throw new ArgumentNullException("machineInformation");
            _configurator = configurator;
            ReadinessName = Localization.TP_ACTIONTEXT_ROLESANDFEATURES;
        }


        /// <summary>
        /// A configuration of the wrong type throws. ConfigureReadiness catches this and marks the
        /// node Error without children.
        /// </summary>
        protected override void Configure()
        {
            var configuration = _configurator.GetConfiguration() as RolesAndFeaturesConfiguration;
            if (configuration == null) throw new InvalidCastException("Couldn't convert the configuration for RolesAndFeatures");
            configuration.rolesAndFeatures.ForEach( raf =>  readinessChecks.Add(raf));
            
        }

        protected override void Check()
        {
            // Setting Ready recomputes the combined state from children that CheckReadiness has
            // already checked, so the Warning and Error tests below see the children's outcome. At
            // most one of the two messages is added.
            ReadinessState = ReadinessState.Ready;
            if (CombinedReadinessState == ReadinessState.Warning)
            {
                AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_CHECKING_WARNING);
            }
            if (CombinedReadinessState == ReadinessState.Error)
            {
                AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_CHECKING_ERROR);
            }
        }

        protected override void InstallImplementation()
        {
            // Follows the same pattern for installation: the combined state computed from the
            // children picks the installation warning or error text.
            ReadinessState = ReadinessState.Ready;
            if (CombinedReadinessState == ReadinessState.Warning)
            {
                AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_INSTALLATION_WARNING);
            }
            if (CombinedReadinessState == ReadinessState.Error)
            {
                AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_INSTALLATION_ERROR);
            }
        }
     
    }
}
