/*
 * Drives the readiness-check shell. On construction it loads every ReadinessBase registered in the
 * IoC container into the check view model, configures it and subscribes to cancel events. Unless
 * running silently, it also starts the checks on a background task. Install (from the UI) or
 * SilentCheckAndInstall runs the installs through the view model and records success in the
 * registry only while IsValid holds. Cancellation goes through the shared _tokenSource and the
 * _isUserCancel flag, which ExitApplication turns into the process exit code.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Caliburn.Micro;

using Installer.Common.System;

using Microsoft.Win32;

using ReadinessCheck.Readiness;
using ReadinessCheck.Readiness.Events;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.ViewModel;
using ReadinessCheck.ViewModel.Interface;

namespace ReadinessCheck
{
    public partial class ShellViewModel : PropertyChangedBase, IShell, IHandle<CancelShellOperationEvent>
    {
        public bool WasInstallSuccessful
        {
            get => _wasInstallSuccessful;
            set 
            {
                _wasInstallSuccessful = value; 
                NotifyOfPropertyChange(() => WasInstallSuccessful);
            }
        }

        public ShellViewModel(IReadinessCheckViewModel readinessCheckReadinessCheckViewModel, ILoggingTool loggingTool, IEventAggregator eventAggregator, IMachineInformation machineInformation, ViewModel.SilentExecution silentExecution)
        {
            CheckReadinessCheckViewModel = readinessCheckReadinessCheckViewModel;
            _loggingTool = loggingTool;
            _machineInformation = machineInformation;
            _isUserCancel = false;

            // Every check must be added before Configure runs, because Configure hooks only the
            // checks present at that point.
            IoC.GetAllInstances(typeof(ReadinessBase)).Cast<ReadinessBase>().ToList().ForEach(rc => CheckReadinessCheckViewModel.AddCheck(rc));
            CheckReadinessCheckViewModel.Configure();

            eventAggregator.Subscribe(this);
            WasInstallSuccessful = false;
            // In silent mode nothing starts here; checks run only through SilentCheckAndInstall.
            if(!silentExecution.IsSilent)
                Check();
        }

        /// <summary>
        /// Runs checks and install synchronously on the calling thread, then always shuts down;
        /// install and the registry write happen only if the checks left IsValid true.
        /// </summary>
        public void SilentCheckAndInstall()
        {
            _tokenSource = new CancellationTokenSource();
            CancellationToken callerCancellationToken = _tokenSource.Token;
            CheckReadinessCheckViewModel.StartCheck(callerCancellationToken);
            if (CheckReadinessCheckViewModel.IsValid)
            {
                CheckReadinessCheckViewModel.Install(callerCancellationToken);
                SetRegEntryForReadinessCheck();
            }
            
            ExitApplication();
        }

        /// <summary>
        /// The token comes from _tokenSource, so CancelExecution can cancel this background check
        /// run.
        /// </summary>
        public void Check()
        {
            _tokenSource = new CancellationTokenSource();
            var callerCancellationToken = _tokenSource.Token;
            TaskFactory taskFactory = new TaskFactory();
            TaskScheduler taskScheduler = TaskScheduler.Default;
            taskFactory.StartNew(() => CheckReadinessCheckViewModel.StartCheck(callerCancellationToken), callerCancellationToken, TaskCreationOptions.LongRunning, taskScheduler);
        }

        public void Install(object sender)
        {
            var tokenSource = new CancellationTokenSource();
            var callerCancellationToken = tokenSource.Token;
            TaskFactory taskFactory = new TaskFactory();
            TaskScheduler taskScheduler = TaskScheduler.Default;
            // Install runs before the registry write so that SetRegEntryForReadinessCheck reads
            // IsValid as it stands after the install steps.
            taskFactory.StartNew(() =>
            {
                this.CheckReadinessCheckViewModel.Install(callerCancellationToken);
                this.SetRegEntryForReadinessCheck();
            }, callerCancellationToken, TaskCreationOptions.LongRunning, taskScheduler);
        }

        /// <summary>
        /// Writes a DWORD value of 0 named ReadinessCheckResult under HKLM and flags success only
        /// when the view model is valid; otherwise nothing is recorded and WasInstallSuccessful
        /// keeps its prior value.
        /// </summary>
        private void SetRegEntryForReadinessCheck()
        {
            if (!CheckReadinessCheckViewModel.IsValid)
                return;
            RegistryEx.CreateRegistryValue(Registry.LocalMachine, "SOFTWARE\\DalroTo\\Setup", "ReadinessCheckResult", 0, true, RegistryValueKind.DWord);
            WasInstallSuccessful = true;
        }

	    public void FinishReadnessCheckClose(object sender)
	    {
		    this.ExitApplication();
	    }

        public void CancelReadinessCheck(object sender)
        {
            // Only a Window sender triggers cancellation. Cancelling and setting the flag before
            // exiting makes ReturnExitCodeForInvalidReadinessCheck see both a requested
            // cancellation and a user cancel, giving the user-exit code.
            if (!(sender is Window)) 
                return;
            CancelExecution();
            _isUserCancel = true;
            ExitApplication();
        }

        public void MinimizeWindow(object sender)
        {
            var window = sender as Window;
            if (window == null)
                return;
            window.WindowState = WindowState.Minimized;
        }

        private void CancelExecution()
        {
            _tokenSource.Cancel();
        }

        public void Handle(CancelShellOperationEvent cancelEvent)
        {
            // The event decides whether the cancel counts as the user's; unlike
            // CancelReadinessCheck, this does not exit the application.
            _loggingTool.LogInfo(cancelEvent.CancelMessage);
            _isUserCancel = cancelEvent.UserCancel;
            CancelExecution();
        }

        private void ExitApplication()
        {
            // Example: valid checks, no user cancel and a pending reboot give
            // SUCCESS_REBOOT_REQUIRED; invalid checks or a user cancel defer to
            // ReturnExitCodeForInvalidReadinessCheck even when a reboot is pending.
            int exitCode = ExitCodes.SUCCESS.GetExitNumber();
            if (!CheckReadinessCheckViewModel.IsValid || _isUserCancel)
            {
                exitCode = ReturnExitCodeForInvalidReadinessCheck();
            }
            else
                if (_machineInformation.IsRebootPending())
            {
                exitCode = ExitCodes.SUCCESS_REBOOT_REQUIRED.GetExitNumber();
            }

            Application.Current.Shutdown(exitCode);
        }

        private int ReturnExitCodeForInvalidReadinessCheck()
        {
            // A cancelled run maps to user exit only when _isUserCancel is set; every other
            // invalid outcome, cancelled or not, is reported as an install failure.
            if (_tokenSource.IsCancellationRequested)
            {
                return _isUserCancel ? ExitCodes.INSTALL_USEREXIT.GetExitNumber() : ExitCodes.INSTALL_FAILURE.GetExitNumber();
            }

            return ExitCodes.INSTALL_FAILURE.GetExitNumber();
        }
    }
}
