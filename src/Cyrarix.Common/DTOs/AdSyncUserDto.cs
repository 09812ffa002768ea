/*
 * One user's AD sync outcome for the REST client, filled by DtoExtensions.ToDto.
 */
namespace Cyrarix.Common.DTOs
{
    public class AdSyncUserDto
    {
        public string DisplayName { get; set; }
        public string AdditionalInformation { get; set; }
        public UserSyncStatusDto UserSyncStatus { get; set; }
        public UserSyncStatusDto AdUserSyncStatus { get; set; }
    }
}
