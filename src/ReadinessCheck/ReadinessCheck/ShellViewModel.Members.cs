/*
 * Holds the shell's logger and machine information, the user-cancel and install-success flags, and
 * a cancellation source. The readiness view model is getter-only, so only construction sets it.
 */
using System.Threading;

using ReadinessCheck.Tools.Interface;
using ReadinessCheck.ViewModel.Interface;

namespace ReadinessCheck
{
    public partial class ShellViewModel
    {
        private readonly ILoggingTool _loggingTool;

        private readonly IMachineInformation _machineInformation;

        private bool _isUserCancel;

        private bool _wasInstallSuccessful;

        private CancellationTokenSource _tokenSource;

        public IReadinessCheckViewModel CheckReadinessCheckViewModel { get; }
    }
}
