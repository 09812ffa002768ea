/*
 * Copies user data field by field between the service layer's UserDomainModel and UserViewModel,
 * with a list overload that maps each element through the single-item ToViewModel. The two single
 * conversions mirror each other except for EnabledTime: the domain side uses default(DateTime) to
 * mean "not set", while the view side uses null. On both results UserID comes from the source's
 * SecurityIdentifier, not from a source UserID, so any conversion makes UserID equal to the
 * security identifier.
 */
using System;
using System.Collections.Generic;

namespace Cyrarix.Common.ViewModels.Extensions
{
    /// <summary>
    /// Contains extensions to convert User DomainModels into ViewModels and vice versa
    /// </summary>
    public static class UserExtensions
    {
        /// <summary>
        /// Returns the given <paramref name="domainModel"/> as a UserViewModel
        /// </summary>
        public static UserViewModel ToViewModel(this Services.Models.UserDomainModel domainModel)
        {
            // An EnabledTime equal to default(DateTime), that is DateTime.MinValue, becomes null,
            // so an unset time reaches the view as empty rather than as the minimum date.
            UserViewModel userViewModel = new UserViewModel()
            {
                IsBlocked = domainModel.IsBlocked,
                IsMarkedForDeletion = domainModel.IsMarkedForDeletion,
                AdditionalInformation = domainModel.AdditionalInformation,
                DisplayName = domainModel.DisplayName,
                DistinguishedName = domainModel.DistinguishedName,
                EmailAddress = domainModel.EmailAddress,
                EnabledActiveDirectory = domainModel.EnabledActiveDirectory,
                EnabledMobilePrint = domainModel.EnabledMobilePrint,
                EnabledDalroTo = domainModel.EnabledDalroTo,
                EnabledTime = domainModel.EnabledTime == default(DateTime) ? (DateTime?)null : domainModel.EnabledTime,
                LogonName = domainModel.LogonName,
                SamAccountName = domainModel.SamAccountName,
                SecurityIdentifier = domainModel.SecurityIdentifier,
                UserID = domainModel.SecurityIdentifier,
                StatusDate = domainModel.StatusDate,
                UserPrincipalName = domainModel.UserPrincipalName,
                UserSyncStatus = domainModel.UserSyncStatus,
                UserSyncTime = domainModel.UserSyncTime,
            };
            return userViewModel;
        }

        /// <summary>
        /// Returns the given <paramref name="viewModel"/> as a UserDomainModel
        /// </summary>
        public static Services.Models.UserDomainModel ToDomainModel(this UserViewModel viewModel)
        {
            // IsBlocked is copied back, so the domain model built here keeps the block state
            // the view model holds.
            Services.Models.UserDomainModel userDomainModel = new Services.Models.UserDomainModel()
            {
                IsBlocked = viewModel.IsBlocked,
                IsMarkedForDeletion = viewModel.IsMarkedForDeletion,
                AdditionalInformation = viewModel.AdditionalInformation,
                DisplayName = viewModel.DisplayName,
                DistinguishedName = viewModel.DistinguishedName,
                EmailAddress = viewModel.EmailAddress,
                EnabledActiveDirectory = viewModel.EnabledActiveDirectory,
                EnabledMobilePrint = viewModel.EnabledMobilePrint,
                EnabledDalroTo = viewModel.EnabledDalroTo,
                EnabledTime = viewModel.EnabledTime == null ? default(DateTime) : viewModel.EnabledTime.Value,
                LogonName = viewModel.LogonName,
                SamAccountName = viewModel.SamAccountName,
                SecurityIdentifier = viewModel.SecurityIdentifier,
                UserID = viewModel.SecurityIdentifier,
                StatusDate = viewModel.StatusDate,
                UserPrincipalName = viewModel.UserPrincipalName,
                UserSyncStatus = viewModel.UserSyncStatus,
                UserSyncTime = viewModel.UserSyncTime,
            };
            // A null EnabledTime has become default(DateTime) here, and ToViewModel turns that
            // back into null, so converting there and back keeps an unset time unset.
            return userDomainModel;
        }

        /// <summary>
        /// Returns all given <paramref name="domainModels"/> as a List of UserViewModel
        /// </summary>
        public static List<UserViewModel> ToViewModel(this IEnumerable<Services.Models.UserDomainModel> domainModels)
        {
            // A null sequence gives null rather than an empty list, so callers must check for
            // null; an empty sequence gives an empty list.
            if (domainModels == null)
            {
                return null;
            }

            List<UserViewModel> userViewModels = new List<UserViewModel>();

            // Elements keep their input order; a null element fails inside the single-item
            // ToViewModel when it reads that element's first property.
            foreach (Services.Models.UserDomainModel userDomainModel in domainModels)
            {
                userViewModels.Add(userDomainModel.ToViewModel());
            }

            // A new list is built on each call, so changing it does not affect the source
            // sequence.
            return userViewModels;
        }
    }
}
