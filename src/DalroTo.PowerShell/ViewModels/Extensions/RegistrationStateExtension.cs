/*
 * Turns a mobile server DTO into a registration-state view model, putting the literal text "NULL"
 * in place of empty text fields.
 */
using Cyrarix.Common.DTOs;

namespace DalroTo.PowerShell.ViewModels.Extensions
{
    internal static class RegistrationStateExtension
    {
        internal static RegistrationStateViewModel ToViewModel(this MobileServerDto model)
        {
            // Null and empty strings both become "NULL", so the output cannot tell them apart,
            // while State is copied unchanged.
            return new RegistrationStateViewModel
            {
                CbRoot = string.IsNullOrEmpty(model.CbRoot) ? "NULL" : model.CbRoot,
                EMail = string.IsNullOrEmpty(model.EMail) ? "NULL" : model.EMail,
                ExternalUrl = string.IsNullOrEmpty(model.ExternalUrl) ? "NULL" : model.ExternalUrl,
                State = model.State
            };
        }
    }
}
