using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Cyrarix.Common.Localization;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// Numbering matches UserSyncStatusViewModel, where 2 is named Deleted rather than Removed.
    /// Casts between the two rely on the values staying equal.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [System.Serializable]
    public enum UserSyncStatus
    {
        Unknown = 0,

        Marked = 1,

        Removed = 2,

        Disabled = 3,

        /// <summary>
        /// Nothing changed in the sync; UserSyncStatusViewModel has no such member.
        /// </summary>
        UnChanged = 4
    }
}
