/*
 * Plain data holder for one user's IDs, name and status flags.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class UserViewModel
    {
        public string UserID { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForRemoval { get; set; }
    }
}
