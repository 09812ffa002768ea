using System.Collections.Generic;

namespace ReadinessCheck.Readiness.FindWindowsUpdates.Configuration
{
    public partial class FindWindowsUpdateConfiguration
    {
        /// <summary>
        /// The update checks FindWindowsUpdates takes as its children.
        /// </summary>
        public List<ReadinessBase> UpdateChecks { get; set; }
    }
}
