/*
 * Collects checks, configures them, then runs checking and install. Both runs take the caller's
 * cancellation token and return a boolean.
 */
using System.Threading;
using ReadinessCheck.Readiness;

namespace ReadinessCheck.ViewModel.Interface
{
    public interface IReadinessCheckViewModel
    {
        bool IsValid { get; }

        void AddCheck(ReadinessBase baseCheck);

        void Configure();

        bool StartCheck(CancellationToken callerCancellationToken);

        bool Install(CancellationToken callerCancellationToken);
    }
}
