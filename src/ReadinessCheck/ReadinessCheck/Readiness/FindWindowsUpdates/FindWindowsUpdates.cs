/*
 * Rolls up a configured set of update checks into one readiness item. Configure pulls the
 * configuration from the injected configurator, requires it to be a FindWindowsUpdateConfiguration
 * and adds each of its update checks as a child. Check then sets this item's own state to Ready
 * and adds a single missing-updates message when the combined state is Warning or Error.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.FindWindowsUpdates.Configuration;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates
{
    public partial class FindWindowsUpdates : ReadinessBase
    {

        public FindWindowsUpdates(
            [NotNull] IReadinessConfigurator<FindWindowsUpdates> readinessConfigurator,
            [NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            if(readinessConfigurator == null)

                throw new ArgumentNullException("readinessConfigurator");
            this._readinessConfigurator = readinessConfigurator;
            this.ReadinessName = Localization.TP_ACTIONTEXT_CHECKUPDATES;
        }

        protected override void Configure()
        {
            // Any other configuration type, or null, yields null here and makes Configure throw.
            var fwuc = _readinessConfigurator.GetConfiguration() as FindWindowsUpdateConfiguration;
            if(fwuc == null)

                throw new InvalidCastException();
            fwuc.UpdateChecks.ForEach(uc => uc.SetAutomaticalMessageHeader(false));
            this.readinessChecks.AddRange(fwuc.UpdateChecks);
        }

        protected override void Check()
        {
            ReadinessState = ReadinessState.Ready;
            // The own state stays Ready, so this message is the only sign here of a Warning or
            // Error combined state.
            if (CombinedReadinessState == ReadinessState.Warning || CombinedReadinessState == ReadinessState.Error)
            {
                AddErrorMessageElement(Localization.TP_UPDATESMISSING);
            }
        }

    }
}
