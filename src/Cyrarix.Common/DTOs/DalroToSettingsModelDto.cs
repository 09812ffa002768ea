/*
 * One user's settings for the client; the nullable flags may be unset. Filled by ToDto.
 */
namespace Cyrarix.Common.DTOs
{
    public class DalroToSettingsModelDto
    {
        public string UserID { get; set; }
        public string DisplayName { get; set; }
        public string EMail { get; set; }
        public string CBRoot { get; set; }
        public bool? UserEnabled { get; set; }
        public bool? UserMobilePrintEnabled { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForRemoval { get; set; }
    }
}
