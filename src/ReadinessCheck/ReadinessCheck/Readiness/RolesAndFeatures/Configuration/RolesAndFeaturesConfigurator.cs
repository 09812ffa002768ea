/*
 * Builds the list of role and feature checks that fits the local server. GetConfiguration wraps
 * the generated list in a new RolesAndFeaturesConfiguration. Generation asks the injected machine
 * information for the server version and core status and picks lists of descriptions from the
 * constants. Each description becomes a ConfigurableRoleAndFeature that shares this object's
 * logging tool, event aggregator and process handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Readiness.RolesAndFeatures.RolesAndFeature;
using ReadinessCheck.Tools.Interface;
using Caliburn.Micro;

namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public partial class RolesAndFeaturesConfigurator : PropertyChangedBase
    {

        public RolesAndFeaturesConfigurator(
            [NotNull] IMachineInformation machineInformation,
            [NotNull] ILoggingTool loggingTool,
            [NotNull] IEventAggregator eventAggregator,
            [NotNull] IProcessHandler processHandler
            )
        {
            if (loggingTool == null)
                throw new ArgumentNullException("loggingTool");
            if (eventAggregator == null)
                throw new ArgumentNullException("eventAggregator");
            if (processHandler == null)
                throw new ArgumentNullException("processHandler");
            this._loggingTool = loggingTool;
            this.processHandler = processHandler;
            this._eventAggregator = eventAggregator;
            this._machineInformation = machineInformation;
        }

        public IReadinessConfiguration GetConfiguration()
        {
            return new RolesAndFeaturesConfiguration()
            {
                rolesAndFeatures = GenerateRolesAndFeatures()
            };
        }

        private List<ReadinessBase> GenerateRolesAndFeatures()
        {
            var serverVersion = _machineInformation.GetServerVersion();
            // An Unknown or DepricatedVersion server stops generation with an exception before any
            // check is built.
            if(serverVersion == ServerVersion.DepricatedVersion || serverVersion == ServerVersion.Unknown)

                throw new InvalidEnumArgumentException("serverVersion");
            // Checks are appended in a fixed order: version-specific list, non-core list, base
            // list. Windows Server 2016 without core gets the 2012-or-newer, non-core and base
            // lists. A core Windows Server 2008 R2 gets the 2008 R2 and base lists. A version
            // matching neither test gets only the non-core and base lists.
            var checks = new List<ReadinessBase>();
            if(serverVersion == ServerVersion.WindowsServer2008R2)

                checks.AddRange(GenerateRolesAndFeatures(RolesAndFeaturesConstants.RolesAndFeatureForWindowsServer2008R2));
            if(serverVersion == ServerVersion.WindowsServer2012 || serverVersion ==  ServerVersion.WindowsServer2012R2 || serverVersion == ServerVersion.WindowsServer2016 || serverVersion == ServerVersion.WindowsServer2019)

                checks.AddRange(GenerateRolesAndFeatures(RolesAndFeaturesConstants.RolesAndFeatureForWindowsServer2012OrNewer));
            // Core
            if(!_machineInformation.IsServerWindowsCore())

                checks.AddRange(GenerateRolesAndFeatures(RolesAndFeaturesConstants.RolesAndFeatureNoCoreServer));
            // everywhere
            checks.AddRange(GenerateRolesAndFeatures(RolesAndFeaturesConstants.RolesAndFeaturesBase));
            return checks;
        }

        private IEnumerable<ReadinessBase> GenerateRolesAndFeatures(List<RoleAndFeatureDTO> dtos)
        {
            var rolesAndFeatures = new List<ReadinessBase>();
            dtos.ForEach(raf => {
                // Each check gets an empty check argument and the install argument for the current
                // version. RolesAndFeatureUniqueName drives the check and RoleAndFeatureDismName
                // drives the install.
                rolesAndFeatures.Add(new ConfigurableRoleAndFeature(this._loggingTool, this._eventAggregator,this.processHandler)
                {
                    RoleAndFeatureName = raf.RoleAndFeatureName,
                    RoleAndFeatureCheckName = raf.RolesAndFeatureUniqueName,
                    RoleAndFeatureCheckArgument = string.Empty,
                    RoleAndFeatureInstallName = raf.RoleAndFeatureDismName,
                    RoleAndFeatureInstallArgument = GetAdditionalInstallCommand()
                });
            });
            return rolesAndFeatures;
        }

        /// <summary>
        /// Queries the server version again on every call, once per generated check. Windows Server
        /// 2012 through 2019 get "/All " with a trailing space, and every other version gets an
        /// empty string.
        /// </summary>
        private string GetAdditionalInstallCommand()
        {
            var serverVersion = _machineInformation.GetServerVersion();
            if (serverVersion == ServerVersion.WindowsServer2012 || serverVersion == ServerVersion.WindowsServer2012R2 || serverVersion == ServerVersion.WindowsServer2016 || serverVersion == ServerVersion.WindowsServer2019)

                return "/All ";
            return string.Empty;
        }

    }

}
