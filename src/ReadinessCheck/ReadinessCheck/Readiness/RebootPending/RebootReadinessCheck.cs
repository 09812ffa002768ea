/*
 * Reports a pending reboot, as given by the injected machine information, as a Warning with an
 * explanatory message, and otherwise sets Ready.
 */
using System;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.RebootPending
{

    public partial class RebootReadinessCheck : ReadinessBase
    {

        public RebootReadinessCheck([NotNull] IMachineInformation machineInformation,[NotNull] ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            if(machineInformation == null)

                throw new ArgumentNullException("machineInformation");
            this._machineInformation = machineInformation;
            this.ReadinessName = Localization.TP_ACTIONTEXT_DETECTREBOOTS;
        }

        protected override void Check()
        {
            if (_machineInformation.IsRebootPending())
            {
                AddErrorMessageElement(Localization.TP_REBOOTREQUIRED);
                AddInfoMessageElement(Localization.TP_REBOOTREQUIRED_INFO);
                // A pending reboot is a Warning, not an Error; the return keeps the Ready
                // assignment below from overwriting it.
                ReadinessState = ReadinessState.Warning;
                return;
            }
            ReadinessState = ReadinessState.Ready;
        }

    }

}
