/*
 * Parallels UserSyncStatus values 0 to 3, calling 2 Deleted where UserSyncStatus calls it Removed.
 */
namespace Cyrarix.Common.ViewModels
{
    public enum UserSyncStatusViewModel
    {
        Unknown = 0,

        Marked = 1,

        Deleted = 2,

        Disabled = 3
    }
}
