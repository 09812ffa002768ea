/*
 * Carries two yes/no options for a user sync, both false by default.
 */
namespace Cyrarix.Common.DTOs
{
    public class UserSyncOptionsDto
    {
        public bool RemoveDisabledUsers { get; set; }
        public bool SyncMailAddresses { get; set; }
    }
}
