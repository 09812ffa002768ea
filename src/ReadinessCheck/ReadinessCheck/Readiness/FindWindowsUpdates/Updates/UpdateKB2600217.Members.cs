/*
 * Keeps a read-only software handler offering IsPatchInstalled as its query.
 */
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Updates
{
    public partial class UpdateKB2600217
    {
        private readonly ISoftwareHandler _softwareHandler;
    }
}
