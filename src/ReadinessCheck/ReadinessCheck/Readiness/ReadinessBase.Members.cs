using System.Collections.Generic;
using Caliburn.Micro;
using ReadinessCheck.Constants;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness
{
    public abstract partial class ReadinessBase
    {
        protected IEventAggregator _eventAggregator;

        protected ILoggingTool _loggingTool;

        /// <summary>
        /// The child checks, checked before this node's own Check.
        /// </summary>
        protected List<ReadinessBase> readinessChecks;

        private readonly ReadinessStateAndMessage readinessStateAndMessage;

        private ReadinessState _combinedReadinessState;

        /// <summary>
        /// The name shown and logged for this check.
        /// </summary>
        public string ReadinessName { get; protected set; }

        protected ILoggingTool Logger
        {
            get { return _loggingTool; }
        }

        /// <summary>
        /// The check's own test; sets ReadinessState and any messages.
        /// </summary>
        protected abstract void Check();
    }
}
