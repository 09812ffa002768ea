/*
 * Builds a user view model from a user DTO: SecurityIdentifier becomes UserID and EnabledDalroTo
 * becomes IsEnabled, and the other fields keep their names.
 */
using Cyrarix.Common.DTOs;

namespace DalroTo.PowerShell.ViewModels.Extensions
{
    internal static class UserExtension
    {
        internal static UserViewModel ToViewModel(this UserDto user)
        {
            return new UserViewModel
            {
                DisplayName = user.DisplayName,
                UserID = user.SecurityIdentifier,
                IsEnabled = user.EnabledDalroTo,
                IsBlocked = user.IsBlocked,
                IsMarkedForRemoval = user.IsMarkedForRemoval,
                UserPrincipalName = user.UserPrincipalName
            };
        }
    }
}
