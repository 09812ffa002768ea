/*
 * Plain data holder for one user's settings and status flags; it holds no logic.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class UserSettingsViewModel
    {
        public string UserID { get; set; }
        public string DisplayName { get; set; }
        public bool UserEnabled { get; set; }
        public bool UserMobilePrintEnabled { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForRemoval { get; set; }
        public string EMail { get; set; }
        public string CBRoot { get; set; }
    }
}
