/*
 * Represents one configurable role or feature that is checked, and can be installed, through the
 * injected process handler. Check runs the check command and, on exit code 0, reads the output for
 * an enabled marker. Any other exit code, and every install result, goes through the shared
 * exit-code mapping, which sets the state and builds error and info messages. Check and
 * InstallImplementation both require the names they use to be non-empty and throw otherwise.
 */
using System;
using System.Linq;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.Tools.Process;
using Caliburn.Micro;

namespace ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature
{
    public partial class ConfigurableRoleAndFeature : ReadinessBaseInstallDecorator
    {

        public ConfigurableRoleAndFeature(
            [NotNull] ILoggingTool loggingTool,
            [NotNull] IEventAggregator eventAggregator,
            [NotNull] IProcessHandler processGenerator) : base(loggingTool, eventAggregator)
        {
            if(processGenerator == null)

                throw new ArgumentNullException("processGenerator");
            this._processGenerator = processGenerator;
        }

        /// <summary>
        /// Setting the name also sets ReadinessName, so the display name follows the configured
        /// role or feature.
        /// </summary>
        public String RoleAndFeatureName
        {
            get { return _roleAndFeatureName; }
            set
            {
                _roleAndFeatureName = value;
                ReadinessName = _roleAndFeatureName;
            }
        }

        protected override void Check()
        {
            if(string.IsNullOrEmpty(RoleAndFeatureName))

                throw new ArgumentNullException("_roleAndFeatureName");
            if(string.IsNullOrEmpty(RoleAndFeatureCheckName))

                throw new ArgumentNullException("RoleAndFeatureCheckName");
            var result = this._processGenerator.CheckRoleAndFeature(RoleAndFeatureCheckName,RoleAndFeatureCheckArgument);
            // Only a nonzero exit code reaches SetReadinessStateBy from here, so its 0 case is
            // reached only from InstallImplementation.
            if (DidProcessFinishProperly(result))
            {
                SetReadinessStateByFeatureState(result);
            }
            else
            {
                SetReadinessStateBy(result);
            }
            
        }

        private bool DidProcessFinishProperly(ProcessResult result)
        {
            return result.ExitCode == 0;
        }
      
        private bool IsFeatureEnabled(ProcessResult result)
        {
            // The feature counts as enabled when at least one non-empty output line contains
            // "[X]". A line "[X] Web Server" gives true, while output with only "[ ]" lines gives
            // false.
            return result.InformationMessage.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Any(info => info.Contains("[X]"));
        }

        private void SetReadinessStateByFeatureState(ProcessResult result)
        {
            var readinessState = ReadinessState.Ready;
            if (!IsFeatureEnabled(result))
            {
                // A disabled feature is a Warning, not an Error; its error message is the role or
                // feature name, a newline and the disabled text.
                readinessState = ReadinessState.Warning;
                AddErrorMessageElement(RoleAndFeatureName, true);
                AddErrorMessageElement(Environment.NewLine);
                AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_FEATURE_DISABLED);
            }
            ReadinessState = readinessState;

        }

        private void SetReadinessStateBy(ProcessResult result)
        {
            // Maps exit codes to states. 0 and 1003 give Ready, -1 gives a cancelled Error, and
            // 3010 and 1001 give a reboot-required Warning. Anything else gives an Error whose
            // text comes from the process output.
            switch (result.ExitCode)
            {
                case 0:
                case 1003:
                    Logger.LogInfo("Ok");
                    ReadinessState = ReadinessState.Ready;
                    break;
                case -1:
                    ReadinessState = ReadinessState.Error;
                    AddErrorMessageElement(RoleAndFeatureName, true);
                    AddErrorMessageElement(Environment.NewLine);
                    AddErrorMessageElement(Localization.TP_ROLESANDFEATURES_CANCELLED);
                    // The info block repeats ReadinessName, which the RoleAndFeatureName setter
                    // keeps equal to the role or feature name.
                    AddInfoMessageElement(this.ReadinessName, true);
                    AddInfoMessageElement(Environment.NewLine);
                    AddInfoMessageElement(Localization.TP_ROLESANDFEATURES_CANCELLED_INFO);
                    Logger.LogError(Localization.TP_ROLESANDFEATURES_CANCELLED + " " + Localization.TP_ROLESANDFEATURES_CANCELLED_INFO);
                    break;
                case 3010:
                case 1001:
                    ReadinessState = ReadinessState.Warning;
                    AddErrorMessageElement(RoleAndFeatureName, true);
                    AddErrorMessageElement(Environment.NewLine);
                    AddErrorMessageElement(Localization.TP_REBOOTREQUIRED);
                    AddInfoMessageElement(Localization.TP_REBOOTREQUIRED_INFO);
                    Logger.LogError(Localization.TP_REBOOTREQUIRED + " " + Localization.TP_REBOOTREQUIRED_INFO );
                    break;
                default:
                    AddErrorMessageElement(RoleAndFeatureName, true);
                    AddErrorMessageElement(Environment.NewLine);
                    ReadinessState = ReadinessState.Error;
                    // Takes the third and second lines from the end of the output as the error
                    // text and advice; shorter output is reported whole as the error text.
                    var output = result.InformationMessage.Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // With five output lines, the error text is the third line and the info text
                    // the fourth. Two lines "a" and "b" give the error text "a b" and an empty
                    // info text.
                    var errorText = output.Length >= 3 ? output[output.Length - 3] : String.Join(" ", output);
                    var infoText = output.Length >= 3 ? output[output.Length - 2] : String.Empty;
                    AddErrorMessageElement(errorText);
                    AddInfoMessageElement(infoText);
                    Logger.LogError(errorText + " " + infoText);
                    break;
            }

        }

        protected override void InstallImplementation()
        {
            if (string.IsNullOrEmpty(RoleAndFeatureName))

                throw new ArgumentNullException("_roleAndFeatureName");
            if (string.IsNullOrEmpty(RoleAndFeatureInstallName))

                throw new ArgumentNullException("RoleAndFeatureInstallName");
           
            // The install result uses the same mapping as a failed check, so an install exit code
            // of 3010 or 1001 leaves a reboot-required Warning.
            var result = this._processGenerator.InstallRoleAndFeature(RoleAndFeatureInstallName, RoleAndFeatureInstallArgument);
            SetReadinessStateBy(result);

        }

    }

}
