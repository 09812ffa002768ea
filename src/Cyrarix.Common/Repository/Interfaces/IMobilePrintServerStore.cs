/*
 * Declares reads and writes of the mobile server entry: its model, its cbRoot, registration data
 * for a registration step, and the user sync time. GetInternalMobileServerUrl returns a string
 * pair built from a step, an internal URL, the domains and an e-mail address.
 */
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using System.Collections.Generic;
using System.DirectoryServices;
using DomainModel = Cyrarix.Common.Models.DomainModel;
using MultiTenancyConfigModel = Cyrarix.Common.Services.Models.MultiTenancyConfigModel;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface IMobilePrintServerStore
    {
        void UpdateUserSyncTime(bool resetUserSyncTime);
        MobileServerModel GetMobileServer();
        System.Tuple<string, string> GetInternalMobileServerUrl(int registrationStep, string internalUrl, IEnumerable<DomainModel> domains, string eMail);
        void SetMobileServerCbRoot(string cbRoot);
        void SetMobileServer(int registrationStep, TpmpsResponseModel responseModel, string computerName, string eMail, string internalUrl);
    }
}
