/*
 * Builds the configuration of the FindWindowsUpdates check. GetConfiguration creates a new
 * FindWindowsUpdateConfiguration on each call. It adds two update checks to the UpdateChecks list
 * only when the machine reports Windows Server 2008 R2. The constructor stores the services once
 * and hands them to those checks, so every call yields new check objects that share the same
 * services.
 */
using System;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.FindWindowsUpdates.Updates;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Configuration
{
    /// <summary>
    /// The updates FindWindowsUpdates checks. Windows Server 2012 and later ship the .NET 4.5
    /// and PowerShell 3 these updates bring, so only 2008 R2 gets update checks.
    /// </summary>
    public class FindWindowsUpdatesConfigurator : IReadinessConfigurator<FindWindowsUpdates>
    {
        private readonly IMachineInformation _machineInformation;

        private readonly ISoftwareHandler _softwareHandler;

        private readonly ILoggingTool _loggingTool;

        private readonly IEventAggregator _eventAggregator;

        public FindWindowsUpdatesConfigurator(
            [NotNull] IMachineInformation machineInformation,
            [NotNull] ISoftwareHandler softwareHandler,
            [NotNull] ILoggingTool loggingTool,
            [NotNull] IEventAggregator eventAggregator)
        {
            // Null dependencies fail at construction, so GetConfiguration can use the fields
            // without checks.
            if (machineInformation == null)
                throw new ArgumentNullException("machineInformation");
            if (softwareHandler == null)
                throw new ArgumentNullException("softwareHandler");
            if (loggingTool == null)
                throw new ArgumentNullException("loggingTool");
            if (eventAggregator == null)
                throw new ArgumentNullException("eventAggregator");
            _machineInformation = machineInformation;
            _softwareHandler = softwareHandler;
            _loggingTool = loggingTool;
            _eventAggregator = eventAggregator;
        }

        public IReadinessConfiguration GetConfiguration()
        {
            var configuration = new FindWindowsUpdateConfiguration();
            // Every other result, Unknown included, returns the configuration with nothing added.
            if (_machineInformation.GetServerVersion() == ServerVersion.WindowsServer2008R2)
            {
                configuration.UpdateChecks.Add(new KB2600088orKB2600217(_softwareHandler, _loggingTool, _eventAggregator));
                // Unlike the check above, this one is not given the software handler.
                configuration.UpdateChecks.Add(new WMF30PowerShell(_loggingTool, _eventAggregator));
            }
            // Callers see only the marker interface and must cast to
            // FindWindowsUpdateConfiguration to read UpdateChecks.
            return configuration;
        }
    }
}
