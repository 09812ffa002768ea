using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Cyrarix.Common.Models;
using Cyrarix.Common.Repository.Models;

namespace Cyrarix.Common.Repository.Extensions
{
    /// <summary>
    /// Converts the store's cached models into those the services hand out.
    /// </summary>
    public static class ModelExtensions
    {
        public static IEnumerable<DomainModel> ToDomainModels(this IEnumerable<DomainDataModel> domainDataModels)
        {
            // ToList builds the copies at once, so later changes to the source sequence do not
            // reach the result.
            return domainDataModels.Select(domain => new DomainModel
            {
                Name = domain.Name,
                Path = domain.Path,
                SecurityIdentifier = domain.SecurityIdentifier,
                StatusOk = domain.StatusOk,
                IsBlackListed = domain.IsBlackListed
            }).ToList();
        }

        public static UserPrincipalDataModel ToDataModel(this UserPrincipal userPrincipal)
        {
            return new UserPrincipalDataModel
            {
                UserPrincipalName = userPrincipal.UserPrincipalName,
                SamAccountName = userPrincipal.SamAccountName,
                SecurityIdentifier = userPrincipal.Sid?.Value,
                DisplayName = userPrincipal.DisplayName,
                EmailAddress = userPrincipal.EmailAddress,
                DistinguishedName = userPrincipal.DistinguishedName,
                Enabled = userPrincipal.Enabled ?? false
            };
        }

        public static UserPrincipalModel ToDomainModel(this UserPrincipalDataModel dataModel)
        {
            return new UserPrincipalModel
            {
                UserPrincipalName = dataModel.UserPrincipalName,
                SamAccountName = dataModel.SamAccountName,
                SecurityIdentifier = dataModel.SecurityIdentifier,
                LogonName = dataModel.LogonName,
                DisplayName = dataModel.DisplayName,
                EmailAddress = dataModel.EmailAddress,
                DistinguishedName = dataModel.DistinguishedName,
                Enabled = dataModel.Enabled
            };
        }
    }
}
