/*
 * Holds the configurator that supplies this check's configuration, fixed once constructed.
 */
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates
{
    public partial class FindWindowsUpdates
    {
        private readonly IReadinessConfigurator<FindWindowsUpdates> _readinessConfigurator;
    }
}
