/*
 * Converts a settings DTO into a user settings view model, copying fields directly except the two
 * enabled flags, which are nullable in the DTO.
 */
using System.Collections.Generic;
using Cyrarix.Common.DTOs;

namespace DalroTo.PowerShell.ViewModels.Extensions
{
    internal static class UserSettingsExtension
    {
        internal static UserSettingsViewModel ToViewModel(this DalroToSettingsModelDto settings)
        {
            // GetValueOrDefault(false) turns a missing UserEnabled or UserMobilePrintEnabled into
            // false, so a null value reads as disabled.
            return new UserSettingsViewModel
            {
                UserID = settings.UserID,
                EMail = settings.EMail,
                UserEnabled = settings.UserEnabled.GetValueOrDefault(false),
                UserMobilePrintEnabled = settings.UserMobilePrintEnabled.GetValueOrDefault(false),
                IsBlocked = settings.IsBlocked,
                IsMarkedForRemoval = settings.IsMarkedForRemoval,
                DisplayName = settings.DisplayName,
                CBRoot = settings.CBRoot
            };
        }
    }
}
