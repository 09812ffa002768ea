/*
 * Plain data holder with four text fields for one synced user.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class SyncUserViewModel
    {
	    public string User { get; set; }
        public string Info { get; set; }
        public string AdStatus { get; set; }
        public string DalroToStatus { get; set; }
    }
}
