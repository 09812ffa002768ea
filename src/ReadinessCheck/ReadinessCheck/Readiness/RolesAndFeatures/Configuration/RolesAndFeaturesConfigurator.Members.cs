/*
 * Holds the services kept for building the roles-and-features configuration: logging, event
 * aggregation, machine information and process handling, all fixed after construction.
 */
using Caliburn.Micro;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public partial class RolesAndFeaturesConfigurator : IReadinessConfigurator<RolesAndFeatureReadiness>
    {
        private readonly ILoggingTool _loggingTool;

        private readonly IEventAggregator _eventAggregator;

        private readonly IMachineInformation _machineInformation;

        private readonly IProcessHandler processHandler;
    }
}
