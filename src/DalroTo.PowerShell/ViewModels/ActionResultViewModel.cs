/*
 * Pairs a success flag with a message; the cmdlets shown write only Message.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class ActionResultViewModel
    {
        public ActionResultViewModel(bool isSucceeded, string message)
        {
            IsSucceeded = isSucceeded;
            Message = message;
        }

        public string Message { get; set; }
        public bool IsSucceeded { get; set; }
    }
}
