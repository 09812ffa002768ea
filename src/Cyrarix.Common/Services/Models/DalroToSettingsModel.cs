namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// A user's DalroTo settings. Sent by the PowerShell client inside UpdateUserModelDto, so it
    /// stays XML-serialisable.
    /// </summary>
    public class DalroToSettingsModel
    {
        public string UserID { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string CbRoot { get; set; }
        public bool UserEnabled { get; set; }
        public bool UserMobilePrintEnabled { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        public string LicenseType { get; set; }
    }
}
