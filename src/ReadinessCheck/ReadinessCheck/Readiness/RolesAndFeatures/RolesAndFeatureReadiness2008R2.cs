/*
 * Variant for Windows Server 2008 R2. It turns each configured role or feature into a 2008 R2
 * child that carries the shared process handler and has empty arguments. Installation runs one
 * process for all children together, and the exit code of that process alone sets this node's own
 * state and messages.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Readiness.RolesAndFeatures.Configuration;
using ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.Tools.Process;

namespace ReadinessCheck.Readiness.RolesAndFeatures

{
    public partial class RolesAndFeatureReadiness2008R2 : RolesAndFeatureReadiness
    {
        public RolesAndFeatureReadiness2008R2([NotNull] IReadinessConfigurator<RolesAndFeatureReadiness> configurator,
            [NotNull] ILoggingTool loggingTool,
            [NotNull] IMachineInformation machineInformation,
            IEventAggregator eventAggregator,
            IProcessHandler processGenerator)
            : base(configurator,loggingTool, machineInformation, eventAggregator)
        {
            // Configure runs later, through ConfigureReadiness, and reads these fields when it
            // builds the children.
            _loggingTool = loggingTool;
            _eventAggregator = eventAggregator;
            _processGenerator = processGenerator;
        }


        protected override void Configure()
        {
            var configuration = _configurator.GetConfiguration() as RolesAndFeaturesConfiguration;
            if (configuration == null) throw new InvalidCastException("Couldn't convert the configuration for RolesAndFeatures");

            // Cast throws if any configured entry is not a ConfigurableRoleAndFeature, and
            // ConfigureReadiness catches that exception. Only the names are copied; both argument
            // properties are set to empty.
            var raf2008R2 = configuration.rolesAndFeatures.Cast<ConfigurableRoleAndFeature>().ToList()
                .Select(roleAndFeature => new ConfigurableRoleAndFeature2008R2(_loggingTool, _eventAggregator, _processGenerator)
                {
                    RoleAndFeatureName = roleAndFeature.RoleAndFeatureName,
                    RoleAndFeatureCheckName = roleAndFeature.RoleAndFeatureCheckName,
                    RoleAndFeatureCheckArgument = string.Empty, 
                    RoleAndFeatureInstallName = roleAndFeature.RoleAndFeatureInstallName,
                    RoleAndFeatureInstallArgument = string.Empty
                }).ToList();
                
            raf2008R2.ForEach(raf => readinessChecks.Add(raf));
        }

        protected override void InstallImplementation()
        {
            // Cast needs every child to be the 2008 R2 type, which holds when the children come
            // from this class's Configure.
            var rc2008R2 = readinessChecks.Cast<ConfigurableRoleAndFeature2008R2>().ToList();
            string featuresToInstall = string.Empty;
            // Builds a space-separated list with a trailing space; for example, children A and B
            // give "A B ".
            rc2008R2.ForEach(rc => featuresToInstall = featuresToInstall + rc.RoleAndFeatureInstallName + " ");
            SetReadinessStateBy(_processGenerator.InstallRoleAndFeature(featuresToInstall, string.Empty));
        }

        /// <summary>
        /// Maps the installer exit code to a result. 0 and 1003 give Ready, 1001 and 3010 give
        /// Warning with reboot-required texts, -1 gives Error with cancellation texts, and any
        /// other code gives Error with text taken from the process output. Every non-Ready case
        /// starts the error text with an underlined header and a line break.
        /// </summary>
        private void SetReadinessStateBy(ProcessResult result)
        {
            string header = "Installing Roles and Features";
            switch (result.ExitCode)
            {
                case 0:
                case 1003:
                    _loggingTool.LogInfo("Ok");
                    ReadinessState = ReadinessState.Ready;
                    break;
                case 1001:
                case 3010:
                    ReadinessState = ReadinessState.Warning;
                    AddErrorMessageElement(header, true);
                    AddErrorMessageElement(Environment.NewLine);
                    AddErrorMessageElement(Localization.TP_REBOOTREQUIRED);
                    AddInfoMessageElement(Localization.TP_REBOOTREQUIRED_INFO);
                    _loggingTool.LogError(Localization.TP_REBOOTREQUIRED + " " + Localization.TP_REBOOTREQUIRED_INFO);
                    break;
                case -1:
                    ReadinessState = ReadinessState.Error;
                    AddErrorMessageElement(header, true);
                    AddErrorMessageElement(Environment.NewLine);
                    AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_CANCELLED);
                    AddInfoMessageElement(ReadinessName, true);
                    AddInfoMessageElement(Environment.NewLine);
                    AddInfoMessageElement(Localization.TP_ROLESANDFEATURES_CANCELLED_INFO);
                    _loggingTool.LogError(Localization.TP_ROLESANDFEATURES_CANCELLED + " " + Localization.TP_ROLESANDFEATURES_CANCELLED_INFO);
                    break;
                default:
                    AddErrorMessageElement(header, true);
                    AddErrorMessageElement(Environment.NewLine);
                    ReadinessState = ReadinessState.Error;
                    // On an unknown code the third-last and second-last non-empty output lines
                    // become the error and info text. Output with fewer than three lines is
                    // reported whole as the error text.
                    var lines = result.InformationMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // Example: output lines "a", "b", "c", "d" give error "b" and info "c". Two
                    // lines "x" and "y" give error "x y" and an empty info text.
                    var errorText = lines.Length >= 3 ? lines[lines.Length - 3] : string.Join(" ", lines);
                    var infoText = lines.Length >= 3 ? lines[lines.Length - 2] : string.Empty;
                    AddErrorMessageElement(errorText);
                    AddInfoMessageElement(infoText);
                    _loggingTool.LogError(errorText + " " + infoText);
                    break;
            }
        }

    }
}
