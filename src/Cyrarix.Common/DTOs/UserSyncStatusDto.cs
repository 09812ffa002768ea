namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Same values as Services.Models.UserSyncStatus (Unknown, Marked, Removed, Disabled), so
    /// the one casts to the other.
    /// </summary>
    public enum UserSyncStatusDto
    {
        Ok = 0,
        ToBeDeleted = 1,
        Deleted = 2,
        Disabled = 3
    }
}
