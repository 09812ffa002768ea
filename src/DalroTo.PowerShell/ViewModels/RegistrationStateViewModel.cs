/*
 * Plain data holder for a registration state, its email and URLs.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class RegistrationStateViewModel
    {
        public int? State { get; set; }
        public string EMail { get; set; }
        public string ExternalUrl { get; set; }
        public string CbRoot { get; set; }
    }
}
