/*
 * A user row sent to the client, keyed by security identifier, with its product flags.
 */
namespace Cyrarix.Common.DTOs
{
    public class UserDto
    {
        public string SecurityIdentifier { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        public bool EnabledDalroTo { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForRemoval { get; set; }
    }
}
