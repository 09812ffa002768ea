/*
 * Holds the list of readiness checks, configures them, and runs their check and install steps in
 * insertion order. It recomputes IsValid whenever any check reports a new CombinedReadinessState.
 * IsValid in turn drives InstallExecutable. A selection event from the aggregator sets
 * SelectedReadinessCheck to the matching check in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Caliburn.Micro;

using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness;
using ReadinessCheck.Readiness.Events;

using ReadinessCheck.Tools.Interface;
using ReadinessCheck.ViewModel.Interface;

namespace ReadinessCheck.ViewModel
{
    public partial class ReadinessCheckReadinessCheckViewModel : PropertyChangedBase, IReadinessCheckViewModel, IHandle<ReadinessBaseSelectedEvent>
    {
        public ReadinessCheckReadinessCheckViewModel([NotNull] IEventAggregator eventAggregator, [NotNull] ILoggingTool loggingTool)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            if (loggingTool == null)
            {
                throw new ArgumentNullException("loggingTool");
            }

            readinessChecks = new List<ReadinessBase>();
            _eventAggregator = eventAggregator;
            _installExecuted = false;
        }

        public ReadinessBase SelectedReadinessCheck
        {
            get => _selectedReadinessCheck;
            set
            {
                _selectedReadinessCheck = value;
                NotifyOfPropertyChange(() => SelectedReadinessCheck);
            }
        }

        public bool InstallExecutable
        {
            // Once _installExecuted is set, the getter returns false whatever value was stored.
            get => _installExecutable && !_installExecuted;
            set
            {
                _installExecutable = value;
                NotifyOfPropertyChange(() => InstallExecutable);
            }
        }

        public void Handle(ReadinessBaseSelectedEvent viewModelEvent)
        {
            SelectReadinessBase(viewModelEvent.selectedReadinesseBase);
        }

        public bool IsValid
        {
            get => _isValid;
            // InstallExecutable is recalculated and notified before the IsValid change is
            // announced.
            set
            {
                _isValid = value;
                CalculateInstallExecutable();
                NotifyOfPropertyChange(() => IsValid);
            }
        }

        public void AddCheck(ReadinessBase baseCheck)
        {
            readinessChecks.Add(baseCheck);
        }

        public void Configure()
        {
            // Each check is configured before the handler is attached, so state changes raised
            // during configuration do not recompute IsValid; checks added after this call are
            // neither configured nor hooked.
            readinessChecks.ForEach(rc => rc.ConfigureReadiness());
            readinessChecks.ForEach(rc => rc.PropertyChanged += CalculateValidState);
            _eventAggregator.Subscribe(this);
        }

        public bool Install(CancellationToken callerCancellationToken)
        {
            readinessChecks.ForEach(rc =>
            {
                // Returning skips only this item, but since the token stays cancelled, every
                // remaining check is skipped too; only ReadinessBaseInstallDecorator instances
                // install anything.
                if(callerCancellationToken.IsCancellationRequested)
                {
                    return;
                }
                var installDecorator = rc as ReadinessBaseInstallDecorator;
                installDecorator?.Install();
            });
            return IsValid;
        }

        public bool StartCheck(CancellationToken callerCancellationToken)
        {
            // The token is passed to each check; the loop itself does not stop on cancellation.
            readinessChecks.ForEach(rc => rc.CheckReadiness(callerCancellationToken));
            return IsValid;
        }

        private void CalculateValidState(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Valid only when no check is in Error, Checking or Unchecked; for example, three
            // checks with one still Checking give false. With no checks, nothing raises this
            // event, so IsValid keeps its initial value.
            if (propertyChangedEventArgs.PropertyName == "CombinedReadinessState")
                IsValid = !readinessChecks.Any(rc => rc.CombinedReadinessState == ReadinessState.Error || rc.CombinedReadinessState == ReadinessState.Checking || rc.CombinedReadinessState == ReadinessState.Unchecked);
        }

        private void CalculateInstallExecutable()
        {
            InstallExecutable = IsValid && !_installExecuted;
        }

        private void SelectReadinessBase(ReadinessBase readinessBase)
        {
            // Yields null if the selected check is not in this list.
            SelectedReadinessCheck = readinessChecks.FirstOrDefault(rc => rc == readinessBase);
        }
    }
}
