/*
 * Declares farm administration: event log sync settings, entries and status, licence servers and
 * their settings, subscription sync settings, Windows service status, AD LDS password settings, AD
 * to AD LDS synchronisation and mobile server registration. The two sync methods take a
 * user-removal flag, a multi-tenancy configuration and a cancellation token, and they return a
 * Task of AdSyncProtocolModel; GetLastSyncProtocoll returns the same model type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IFarmManagementService
    {
        List<string> GetEventLogSourceEntries();
        EventLogSyncServiceModel GetEventLogSyncServiceConfig();
        AdSyncProtocolModel GetLastSyncProtocoll();
        List<LicenseServer> GetLicenseServer();
        LicenseServerSettingModel GetLicenseServerSettings();
        SubscriptionsSettingModel GetSyncLicenseServerSettings();
        EventLogEntriesModel GetSyncSvcStatus();
        string GetWindowsServiceStatus(string serviceName);
        void SetAdamPasswordSettingAttributes(AdamPasswordSettingModel aDamPasswordSettingModel);
        void SetEventLogSyncServiceConfig(EventLogSyncServiceModel eventLogSyncServiceModel);
        void SetLicenseServerSettings(LicenseServerSettingModel licSettings);
        void SetSyncLicenseServerSettings(SubscriptionsSettingModel SubSetting);
        Task<AdSyncProtocolModel> SyncAdLdsWithAdAsync(bool removeUsers, MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken);
        Task<AdSyncProtocolModel> SyncAdLdsWithAdAsyncAndEmailsAdress(bool removeUsers, MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken);
        int TpmpsRegistration(MobileServerModel mobileServerModel, MultiTenancyConfigModel multiTenancyConfig);
        /// <summary>
        /// GetMobileServerCbRoot and SetMobileServerCbRoot read and write cbRoot as a plain string,
        /// as IMobilePrintServerStore.SetMobileServerCbRoot does.
        /// </summary>
        string GetMobileServerCbRoot();
        MobileServerModel GetMobileServerModel();
        void SetMobileServerCbRoot(string cbRoot);
    }
}
