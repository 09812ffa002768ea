/*
 * Holds the software handler, whose only query is IsPatchInstalled.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates
{
    public partial class UpdateKB2600088
    {
        private readonly ISoftwareHandler _softwareHandler;
    }
}
