/*
 * Holds the view model's list of checks, its event aggregator, install and validity flags, and the
 * check currently held as selected.
 */
using System.Collections.Generic;

using Caliburn.Micro;

using ReadinessCheck.Readiness;

namespace ReadinessCheck.ViewModel
{
    public partial class ReadinessCheckReadinessCheckViewModel
    {
        private readonly List<ReadinessBase> readinessChecks;

        private readonly IEventAggregator _eventAggregator;

        private bool _installExecuted;

        private bool _installExecutable;

        private bool _isValid;

        private ReadinessBase _selectedReadinessCheck;
    }
}
