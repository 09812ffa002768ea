namespace SolroTec.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class DialogStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DialogStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolroTec.Resources.DialogStrings", typeof(DialogStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string ERROR_ProxyThumbprint {
            get {
                return ResourceManager.GetString("ERROR_ProxyThumbprint", resourceCulture);
            }
        }

        public static string ERROR_PublicSharing_NotANumber {
            get {
                return ResourceManager.GetString("ERROR_PublicSharing_NotANumber", resourceCulture);
            }
        }

        public static string LABEL_AirPrintAdress {
            get {
                return ResourceManager.GetString("LABEL_AirPrintAdress", resourceCulture);
            }
        }

        public static string LABEL_BBEServer {
            get {
                return ResourceManager.GetString("LABEL_BBEServer", resourceCulture);
            }
        }

        public static string LABEL_BBEServer__ITPolicyInfoCreateUpdate {
            get {
                return ResourceManager.GetString("LABEL_BBEServer__ITPolicyInfoCreateUpdate", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_Password {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_Password", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_SelectOption {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_SelectOption", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_ServerName {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_ServerName", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_UseBlackBerry {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_UseBlackBerry", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_UserName {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_UserName", resourceCulture);
            }
        }

        public static string LABEL_BBEServer_UserNameHelper {
            get {
                return ResourceManager.GetString("LABEL_BBEServer_UserNameHelper", resourceCulture);
            }
        }

        public static string LABEL_Cancel {
            get {
                return ResourceManager.GetString("LABEL_Cancel", resourceCulture);
            }
        }

        public static string LABEL_Close {
            get {
                return ResourceManager.GetString("LABEL_Close", resourceCulture);
            }
        }

        public static string LABEL_ConfigureMachine {
            get {
                return ResourceManager.GetString("LABEL_ConfigureMachine", resourceCulture);
            }
        }

        public static string LABEL_ConfigurePublishingService {
            get {
                return ResourceManager.GetString("LABEL_ConfigurePublishingService", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_ClientCommunicationPort {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_ClientCommunicationPort", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_External {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_External", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_Header1 {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_Header1", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_Header2 {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_Header2", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_Header3 {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_Header3", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_Hostname {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_Hostname", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_Internal {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_Internal", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_ServerCommunicationPort {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_ServerCommunicationPort", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_SSLCertificate {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_SSLCertificate", resourceCulture);
            }
        }

        public static string LABEL_ConnectionSetting_UseSSL {
            get {
                return ResourceManager.GetString("LABEL_ConnectionSetting_UseSSL", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstance_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstance_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstanceConnectionSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstanceConnectionSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstanceCyrarixPassword_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstanceCyrarixPassword_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstanceDataSynchronisation_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstanceDataSynchronisation_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstanceMailSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstanceMailSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationFromPrimaryinstanceMDMSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationFromPrimaryinstanceMDMSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstances_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstances_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstancesConnectionSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstancesConnectionSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstancesCyrarixPassword_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstancesCyrarixPassword_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstancesDataSynchronisation_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstancesDataSynchronisation_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstancesMailSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstancesMailSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CopyConfigurationToSecondaryInstancesMDMSettings_Description {
            get {
                return ResourceManager.GetString("LABEL_CopyConfigurationToSecondaryInstancesMDMSettings_Description", resourceCulture);
            }
        }

        public static string LABEL_CyrarixProxy_CertExample {
            get {
                return ResourceManager.GetString("LABEL_CyrarixProxy_CertExample", resourceCulture);
            }
        }

        public static string LABEL_CyrarixProxy_ServerUrlExample {
            get {
                return ResourceManager.GetString("LABEL_CyrarixProxy_ServerUrlExample", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_CompanyName {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_CompanyName", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_DetailSelectModeCertificate {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_DetailSelectModeCertificate", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_DetailSelectModeSCEP {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_DetailSelectModeSCEP", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SamsungMDM {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SamsungMDM", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SCEPIssuerThumbprint {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SCEPIssuerThumbprint", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SCEPServer {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SCEPServer", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SCEPServerChallengePattern {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SCEPServerChallengePattern", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SCEPServerChallengeUrl {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SCEPServerChallengeUrl", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SCEPServerUrl {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SCEPServerUrl", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SelectModeCertificate {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SelectModeCertificate", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_SelectModeSCEP {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_SelectModeSCEP", resourceCulture);
            }
        }

        public static string LABEL_CyrarixPushServer_ServerPacketIDSamsung {
            get {
                return ResourceManager.GetString("LABEL_CyrarixPushServer_ServerPacketIDSamsung", resourceCulture);
            }
        }

        public static string LABEL_DbSyncLog {
            get {
                return ResourceManager.GetString("LABEL_DbSyncLog", resourceCulture);
            }
        }

        public static string LABEL_DeleteLogEntriesFromPrimaryPublishingService_Description {
            get {
                return ResourceManager.GetString("LABEL_DeleteLogEntriesFromPrimaryPublishingService_Description", resourceCulture);
            }
        }

        public static string LABEL_DeleteLogEntriesFromSecondaryPublishingService_Description {
            get {
                return ResourceManager.GetString("LABEL_DeleteLogEntriesFromSecondaryPublishingService_Description", resourceCulture);
            }
        }

        public static string LABEL_Email {
            get {
                return ResourceManager.GetString("LABEL_Email", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_SendEmailUserAccount {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_SendEmailUserAccount", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_SendEmailUserPassword {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_SendEmailUserPassword", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_SenderEmailAddress {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_SenderEmailAddress", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_SenderName {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_SenderName", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_SslEnabled {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_SslEnabled", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_TPMCertificateMailTemplate {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_TPMCertificateMailTemplate", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_TPMMailTemplate {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_TPMMailTemplate", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_UseAuthentication {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_UseAuthentication", resourceCulture);
            }
        }

        public static string LABEL_EmailSettings_UserMailTemplate {
            get {
                return ResourceManager.GetString("LABEL_EmailSettings_UserMailTemplate", resourceCulture);
            }
        }

        public static string LABEL_EmailTemplate {
            get {
                return ResourceManager.GetString("LABEL_EmailTemplate", resourceCulture);
            }
        }

        public static string LABEL_EventLog {
            get {
                return ResourceManager.GetString("LABEL_EventLog", resourceCulture);
            }
        }

        public static string LABEL_EventLog_DatabaseMainConnectionString {
            get {
                return ResourceManager.GetString("LABEL_EventLog_DatabaseMainConnectionString", resourceCulture);
            }
        }

        public static string LABEL_EventLog_Password {
            get {
                return ResourceManager.GetString("LABEL_EventLog_Password", resourceCulture);
            }
        }

        public static string LABEL_EventLog_ServiceDownMessage {
            get {
                return ResourceManager.GetString("LABEL_EventLog_ServiceDownMessage", resourceCulture);
            }
        }

        public static string LABEL_EventLog_StartName {
            get {
                return ResourceManager.GetString("LABEL_EventLog_StartName", resourceCulture);
            }
        }

        public static string LABEL_EventLog_StartNameHelper {
            get {
                return ResourceManager.GetString("LABEL_EventLog_StartNameHelper", resourceCulture);
            }
        }

        public static string LABEL_EventLog_SyncInterval {
            get {
                return ResourceManager.GetString("LABEL_EventLog_SyncInterval", resourceCulture);
            }
        }

        public static string LABEL_EventLog_UserHomeLocation {
            get {
                return ResourceManager.GetString("LABEL_EventLog_UserHomeLocation", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AirPrintEnabled {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AirPrintEnabled", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AllowAndroid {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AllowAndroid", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AllowAutoUpDownload {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AllowAutoUpDownload", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AllowIos {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AllowIos", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AllowOtherActiveSyncClients {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AllowOtherActiveSyncClients", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_AllowWeb {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_AllowWeb", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_BlackBerry {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_BlackBerry", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_DevicesWithoutCyrarixApp {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_DevicesWithoutCyrarixApp", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_DevicesWithoutMDMProfiles {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_DevicesWithoutMDMProfiles", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_MDMAllDevices {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_MDMAllDevices", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_MDMOnlySelectedDevices {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_MDMOnlySelectedDevices", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_OnlyWithiOSMDMProfile {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_OnlyWithiOSMDMProfile", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_OnlyWithSamsungMDMProfile {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_OnlyWithSamsungMDMProfile", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_Text {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_Text", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettings_WithMDM {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettings_WithMDM", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowAndroid {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowAndroid", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowIos {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowIos", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowManagediOS {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowManagediOS", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowManagedMACOS {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowManagedMACOS", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowManagedSamsung {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowManagedSamsung", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowOtherActiveSyncClients {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowOtherActiveSyncClients", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AllowWeb {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AllowWeb", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_AutoUpDownload {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_AutoUpDownload", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_BlackBerry {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_BlackBerry", resourceCulture);
            }
        }

        public static string LABEL_GeneralMDMSettingsDialog_DevicesWithMDM {
            get {
                return ResourceManager.GetString("LABEL_GeneralMDMSettingsDialog_DevicesWithMDM", resourceCulture);
            }
        }

        public static string LABEL_Level {
            get {
                return ResourceManager.GetString("LABEL_Level", resourceCulture);
            }
        }

        public static string LABEL_LogonSettings {
            get {
                return ResourceManager.GetString("LABEL_LogonSettings", resourceCulture);
            }
        }

        public static string LABEL_MachineName {
            get {
                return ResourceManager.GetString("LABEL_MachineName", resourceCulture);
            }
        }

        public static string LABEL_MailServerSettings {
            get {
                return ResourceManager.GetString("LABEL_MailServerSettings", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Host {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Host", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Password {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Password", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Port {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Port", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Type {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Type", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Type_Http {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Type_Http", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Type_Socks4 {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Type_Socks4", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Type_Socks4a {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Type_Socks4a", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Type_Socks5 {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Type_Socks5", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_UseAuth {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_UseAuth", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_useMdmProxy {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_useMdmProxy", resourceCulture);
            }
        }

        public static string LABEL_MdmProxy_Username {
            get {
                return ResourceManager.GetString("LABEL_MdmProxy_Username", resourceCulture);
            }
        }

        public static string LABEL_MEServer {
            get {
                return ResourceManager.GetString("LABEL_MEServer", resourceCulture);
            }
        }

        public static string LABEL_MEServer_CyrarixMailboxAccount {
            get {
                return ResourceManager.GetString("LABEL_MEServer_CyrarixMailboxAccount", resourceCulture);
            }
        }

        public static string LABEL_MEServer_MicrosoftEServer {
            get {
                return ResourceManager.GetString("LABEL_MEServer_MicrosoftEServer", resourceCulture);
            }
        }

        public static string LABEL_MEServer_Password {
            get {
                return ResourceManager.GetString("LABEL_MEServer_Password", resourceCulture);
            }
        }

        public static string LABEL_MEServer_Port {
            get {
                return ResourceManager.GetString("LABEL_MEServer_Port", resourceCulture);
            }
        }

        public static string LABEL_MEServer_UseSSLTLS {
            get {
                return ResourceManager.GetString("LABEL_MEServer_UseSSLTLS", resourceCulture);
            }
        }

        public static string LABEL_ModuleNames {
            get {
                return ResourceManager.GetString("LABEL_ModuleNames", resourceCulture);
            }
        }

        public static string LABEL_NO {
            get {
                return ResourceManager.GetString("LABEL_NO", resourceCulture);
            }
        }

        public static string LABEL_OK {
            get {
                return ResourceManager.GetString("LABEL_OK", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_EnableActiveSyncOnUserImport {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_EnableActiveSyncOnUserImport", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_EnableActiveSyncOnUserImportInfo {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_EnableActiveSyncOnUserImportInfo", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_EnableAirPrint {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_EnableAirPrint", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_EnableAirPrintAdressInfo {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_EnableAirPrintAdressInfo", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_EnableAirPrintInfo {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_EnableAirPrintInfo", resourceCulture);
            }
        }

        public static string LABEL_OtherSettings_GPS {
            get {
                return ResourceManager.GetString("LABEL_OtherSettings_GPS", resourceCulture);
            }
        }

        public static string LABEL_Password {
            get {
                return ResourceManager.GetString("LABEL_Password", resourceCulture);
            }
        }

        public static string LABEL_Password_AdvancedPasswordSettings {
            get {
                return ResourceManager.GetString("LABEL_Password_AdvancedPasswordSettings", resourceCulture);
            }
        }

        public static string LABEL_Password_AdvancedPasswordSettingsDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_AdvancedPasswordSettingsDialog", resourceCulture);
            }
        }

        public static string LABEL_Password_AllowPassworSavingForNewUsers {
            get {
                return ResourceManager.GetString("LABEL_Password_AllowPassworSavingForNewUsers", resourceCulture);
            }
        }

        public static string LABEL_Password_MaximumFailedLogonCount {
            get {
                return ResourceManager.GetString("LABEL_Password_MaximumFailedLogonCount", resourceCulture);
            }
        }

        public static string LABEL_Password_MinimumPasswordLength {
            get {
                return ResourceManager.GetString("LABEL_Password_MinimumPasswordLength", resourceCulture);
            }
        }

        public static string LABEL_Password_PasswordChangeInterval {
            get {
                return ResourceManager.GetString("LABEL_Password_PasswordChangeInterval", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsCharacters {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsCharacters", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsCharactersDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsCharactersDialog", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsNumbers {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsNumbers", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsNumbersDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsNumbersDialog", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsSymbols {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsSymbols", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdContainsSymbolsDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdContainsSymbolsDialog", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdhasOnlyNumbers {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdhasOnlyNumbers", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdhasOnlyNumbersDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdhasOnlyNumbersDialog", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdIsActivated {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdIsActivated", resourceCulture);
            }
        }

        public static string LABEL_Password_PwdIsActivatedDialog {
            get {
                return ResourceManager.GetString("LABEL_Password_PwdIsActivatedDialog", resourceCulture);
            }
        }

        public static string LABEL_Proxy_CertFriendlyName {
            get {
                return ResourceManager.GetString("LABEL_Proxy_CertFriendlyName", resourceCulture);
            }
        }

        public static string LABEL_Proxy_CertNotFound {
            get {
                return ResourceManager.GetString("LABEL_Proxy_CertNotFound", resourceCulture);
            }
        }

        public static string LABEL_Proxy_ProxyPingStatus {
            get {
                return ResourceManager.GetString("LABEL_Proxy_ProxyPingStatus", resourceCulture);
            }
        }

        public static string LABEL_Proxy_ProxyTPCCFileSrvUrl {
            get {
                return ResourceManager.GetString("LABEL_Proxy_ProxyTPCCFileSrvUrl", resourceCulture);
            }
        }

        public static string LABEL_Proxy_ProxyTPMSSLCertThumbprint {
            get {
                return ResourceManager.GetString("LABEL_Proxy_ProxyTPMSSLCertThumbprint", resourceCulture);
            }
        }

        public static string LABEL_Proxy_ProxyWebSiteName {
            get {
                return ResourceManager.GetString("LABEL_Proxy_ProxyWebSiteName", resourceCulture);
            }
        }

        public static string LABEL_Proxy_ProxyWebSiteNameNotFound {
            get {
                return ResourceManager.GetString("LABEL_Proxy_ProxyWebSiteNameNotFound", resourceCulture);
            }
        }

        public static string LABEL_ProxySettings {
            get {
                return ResourceManager.GetString("LABEL_ProxySettings", resourceCulture);
            }
        }

        public static string LABEL_ProxySettingsDialog {
            get {
                return ResourceManager.GetString("LABEL_ProxySettingsDialog", resourceCulture);
            }
        }

        public static string LABEL_ProxyTPCCFileSrvUrl_IS_Set {
            get {
                return ResourceManager.GetString("LABEL_ProxyTPCCFileSrvUrl_IS_Set", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_EnableSharing {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_EnableSharing", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_FileExpiredIn {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_FileExpiredIn", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_FileMaxSize {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_FileMaxSize", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_InternalAdressRangeRegEx {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_InternalAdressRangeRegEx", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_InternalAdressRangeRegExExample {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_InternalAdressRangeRegExExample", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_IsPreview {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_IsPreview", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_IsPublic {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_IsPublic", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_WorkplaceAccountName {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_WorkplaceAccountName", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_WorkplaceAccountPassword {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_WorkplaceAccountPassword", resourceCulture);
            }
        }

        public static string LABEL_PublicSharing_WorkplaceLinkInfo {
            get {
                return ResourceManager.GetString("LABEL_PublicSharing_WorkplaceLinkInfo", resourceCulture);
            }
        }

        public static string LABEL_PublicSharingSettingsDialog {
            get {
                return ResourceManager.GetString("LABEL_PublicSharingSettingsDialog", resourceCulture);
            }
        }

        public static string LABEL_SecondaryServer {
            get {
                return ResourceManager.GetString("LABEL_SecondaryServer", resourceCulture);
            }
        }

        public static string LABEL_ServerType {
            get {
                return ResourceManager.GetString("LABEL_ServerType", resourceCulture);
            }
        }

        public static string LABEL_SMTPServer {
            get {
                return ResourceManager.GetString("LABEL_SMTPServer", resourceCulture);
            }
        }

        public static string LABEL_SMTPServer_MailServerName {
            get {
                return ResourceManager.GetString("LABEL_SMTPServer_MailServerName", resourceCulture);
            }
        }

        public static string LABEL_SMTPServer_Port {
            get {
                return ResourceManager.GetString("LABEL_SMTPServer_Port", resourceCulture);
            }
        }

        public static string LABEL_SMTPServer_VirtualEmailDomain {
            get {
                return ResourceManager.GetString("LABEL_SMTPServer_VirtualEmailDomain", resourceCulture);
            }
        }

        public static string Message_GenerateCertAndTPMs {
            get {
                return ResourceManager.GetString("Message_GenerateCertAndTPMs", resourceCulture);
            }
        }

        public static string Message_PublishingServiceManageConfirmation {
            get {
                return ResourceManager.GetString("Message_PublishingServiceManageConfirmation", resourceCulture);
            }
        }

        public static string Message_RemovePublishingServiceConfirmation {
            get {
                return ResourceManager.GetString("Message_RemovePublishingServiceConfirmation", resourceCulture);
            }
        }

        public static string Message_RemovePublishingServiceFailed {
            get {
                return ResourceManager.GetString("Message_RemovePublishingServiceFailed", resourceCulture);
            }
        }

        public static string TITLE_CopyConfigurationFromPrimaryinstanceDialog {
            get {
                return ResourceManager.GetString("TITLE_CopyConfigurationFromPrimaryinstanceDialog", resourceCulture);
            }
        }

        public static string TITLE_CopyConfigurationToSecondaryInstancesDialog {
            get {
                return ResourceManager.GetString("TITLE_CopyConfigurationToSecondaryInstancesDialog", resourceCulture);
            }
        }

        public static string Title_DeleteLogEntries {
            get {
                return ResourceManager.GetString("Title_DeleteLogEntries", resourceCulture);
            }
        }

        public static string Title_GenerateCertAndTPMs {
            get {
                return ResourceManager.GetString("Title_GenerateCertAndTPMs", resourceCulture);
            }
        }

        public static string TITLE_LogEntriesFiltersDialog {
            get {
                return ResourceManager.GetString("TITLE_LogEntriesFiltersDialog", resourceCulture);
            }
        }

        public static string TITLE_ManageServerServicesDialog {
            get {
                return ResourceManager.GetString("TITLE_ManageServerServicesDialog", resourceCulture);
            }
        }

        public static string Title_PublishingServiceManage {
            get {
                return ResourceManager.GetString("Title_PublishingServiceManage", resourceCulture);
            }
        }

        public static string Title_RemovePublishingService {
            get {
                return ResourceManager.GetString("Title_RemovePublishingService", resourceCulture);
            }
        }

        public static string ToolTip_BBEServer_Clipboard {
            get {
                return ResourceManager.GetString("ToolTip_BBEServer_Clipboard", resourceCulture);
            }
        }
    }
}
