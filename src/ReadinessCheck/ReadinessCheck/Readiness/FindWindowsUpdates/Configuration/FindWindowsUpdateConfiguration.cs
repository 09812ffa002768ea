/*
 * A readiness configuration whose constructor sets UpdateChecks to an empty List of ReadinessBase,
 * so the list exists before any checks are added.
 */
using System.Collections.Generic;
using ReadinessCheck.Readiness.Interface;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Configuration
{
    public partial class FindWindowsUpdateConfiguration : IReadinessConfiguration
    {
        public FindWindowsUpdateConfiguration()
        {
            UpdateChecks = new List<ReadinessBase>();
        }
    }
}
