using System.Linq;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates
{

    /// <summary>
    /// Satisfied when either update is installed, so the two checks are combined as an OR.
    /// </summary>
    public class KB2600088orKB2600217 : ReadinessBase
    {

        public KB2600088orKB2600217(ISoftwareHandler softwareHandler, ILoggingTool loggingTool, IEventAggregator eventAggregator) : base(loggingTool, eventAggregator)
        {
            readinessChecks.Add(new UpdateKB2600088(softwareHandler, loggingTool, eventAggregator));
            readinessChecks.Add(new UpdateKB2600217(softwareHandler, loggingTool, eventAggregator));
        }

        /// <summary>
        /// The combined state, which the parent's roll-up reads, is derived from the children: Ready
        /// if any child is Ready. Otherwise Error or Warning only when every child shares that
        /// state, and Unchecked for a mix.
        /// </summary>
        public override ReadinessState CombinedReadinessState
        {
            get
            {
                    if (readinessChecks.Any(rc => rc.CombinedReadinessState == ReadinessState.Ready))
                {
                    return ReadinessState.Ready;
                }
                if (readinessChecks.All(rc => rc.CombinedReadinessState == ReadinessState.Error))
                {
                    return ReadinessState.Error;
                }
                if (readinessChecks.All(rc => rc.CombinedReadinessState == ReadinessState.Warning))
                {
                    return ReadinessState.Warning;
                }
                return ReadinessState.Unchecked;
            }
        }

        /// <summary>
        /// Only sets the base value; the reported state still comes from the children.
        /// </summary>
        protected override void Check()
        {
            ReadinessState = ReadinessState.Ready;
          
        }

    }
}
