namespace CCSAdminReporting.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ReportStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CCSAdminReporting.Resources.ReportStrings", typeof(ReportStrings).Assembly);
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
        

        public static string ACTION_Export {
            get {
                return ResourceManager.GetString("ACTION_Export", resourceCulture);
            }
        }
        

        public static string ACTION_Dalroto_sync {
            get {
                return ResourceManager.GetString("ACTION_Dalroto_sync", resourceCulture);
            }
        }
        

        public static string Apps_Platforms_Number_Of_Installations {
            get {
                return ResourceManager.GetString("Apps_Platforms_Number_Of_Installations", resourceCulture);
            }
        }
        

        public static string CCSCoverage_ChartLegend_CCSClient {
            get {
                return ResourceManager.GetString("CCSCoverage_ChartLegend_CCSClient", resourceCulture);
            }
        }
        

        public static string CCSCoverage_ChartLegend_NotCCSClient {
            get {
                return ResourceManager.GetString("CCSCoverage_ChartLegend_NotCCSClient", resourceCulture);
            }
        }
        

        public static string CCSCoverageStatus_ChartTitle {
            get {
                return ResourceManager.GetString("CCSCoverageStatus_ChartTitle", resourceCulture);
            }
        }
        

        public static string ChartExport_asImage {
            get {
                return ResourceManager.GetString("ChartExport_asImage", resourceCulture);
            }
        }
        

        public static string ChartExport_asPDF {
            get {
                return ResourceManager.GetString("ChartExport_asPDF", resourceCulture);
            }
        }
        

        public static string ChartPrint {
            get {
                return ResourceManager.GetString("ChartPrint", resourceCulture);
            }
        }
        

        public static string ChartTitle_Apps {
            get {
                return ResourceManager.GetString("ChartTitle_Apps", resourceCulture);
            }
        }
        

        public static string ChartTitle_Manufacturer {
            get {
                return ResourceManager.GetString("ChartTitle_Manufacturer", resourceCulture);
            }
        }
        

        public static string ChartTitle_Model {
            get {
                return ResourceManager.GetString("ChartTitle_Model", resourceCulture);
            }
        }
        

        public static string ChartTitle_Platforms {
            get {
                return ResourceManager.GetString("ChartTitle_Platforms", resourceCulture);
            }
        }
        

        public static string ChartTitle_Platforms_Platforms {
            get {
                return ResourceManager.GetString("ChartTitle_Platforms_Platforms", resourceCulture);
            }
        }
        

        public static string ChartTitle_Version {
            get {
                return ResourceManager.GetString("ChartTitle_Version", resourceCulture);
            }
        }
        

        public static string CurrentRoaming_ChartTitle {
            get {
                return ResourceManager.GetString("CurrentRoaming_ChartTitle", resourceCulture);
            }
        }
        

        public static string Data_NotEnoughLicenseMessage {
            get {
                return ResourceManager.GetString("Data_NotEnoughLicenseMessage", resourceCulture);
            }
        }
        

        public static string Data_NotLicenseMessage {
            get {
                return ResourceManager.GetString("Data_NotLicenseMessage", resourceCulture);
            }
        }
        

        public static string DevicesPerManufacturer_ChartTitle {
            get {
                return ResourceManager.GetString("DevicesPerManufacturer_ChartTitle", resourceCulture);
            }
        }
        

        public static string DevicesPerOS_ChartTitle {
            get {
                return ResourceManager.GetString("DevicesPerOS_ChartTitle", resourceCulture);
            }
        }
        

        public static string Label_TPGadget_Date {
            get {
                return ResourceManager.GetString("Label_TPGadget_Date", resourceCulture);
            }
        }
        

        public static string Label_TPGadget_DateNA {
            get {
                return ResourceManager.GetString("Label_TPGadget_DateNA", resourceCulture);
            }
        }
        

        public static string Label_TPGadget_LicensesAvailable {
            get {
                return ResourceManager.GetString("Label_TPGadget_LicensesAvailable", resourceCulture);
            }
        }
        

        public static string Label_TPGadget_LicensesAvailableNA {
            get {
                return ResourceManager.GetString("Label_TPGadget_LicensesAvailableNA", resourceCulture);
            }
        }
        

        public static string Platforms_UnknownOSVersionName {
            get {
                return ResourceManager.GetString("Platforms_UnknownOSVersionName", resourceCulture);
            }
        }
        

        public static string Roaming_ChartLegend_NotRoaming {
            get {
                return ResourceManager.GetString("Roaming_ChartLegend_NotRoaming", resourceCulture);
            }
        }
        

        public static string Roaming_ChartLegend_Roaming {
            get {
                return ResourceManager.GetString("Roaming_ChartLegend_Roaming", resourceCulture);
            }
        }
        

        public static string Roaming_ChartLegend_UnknownRoaming {
            get {
                return ResourceManager.GetString("Roaming_ChartLegend_UnknownRoaming", resourceCulture);
            }
        }
        

        public static string Roaming_ChratTitle_Roaming {
            get {
                return ResourceManager.GetString("Roaming_ChratTitle_Roaming", resourceCulture);
            }
        }
        

        public static string Title_BlockedLicenses {
            get {
                return ResourceManager.GetString("Title_BlockedLicenses", resourceCulture);
            }
        }
        

        public static string Title_CyrarixEnterprisePortal {
            get {
                return ResourceManager.GetString("Title_CyrarixEnterprisePortal", resourceCulture);
            }
        }
        

        public static string Title_Date {
            get {
                return ResourceManager.GetString("Title_Date", resourceCulture);
            }
        }
        

        public static string Title_DemoLicense {
            get {
                return ResourceManager.GetString("Title_DemoLicense", resourceCulture);
            }
        }
        

        public static string Title_DemoLicenseHeader {
            get {
                return ResourceManager.GetString("Title_DemoLicenseHeader", resourceCulture);
            }
        }
        

        public static string Title_Description {
            get {
                return ResourceManager.GetString("Title_Description", resourceCulture);
            }
        }
        

        public static string Title_EndofSubscription {
            get {
                return ResourceManager.GetString("Title_EndofSubscription", resourceCulture);
            }
        }
        

        public static string Title_EventDetails {
            get {
                return ResourceManager.GetString("Title_EventDetails", resourceCulture);
            }
        }
        

        public static string Title_EventId {
            get {
                return ResourceManager.GetString("Title_EventId", resourceCulture);
            }
        }
        

        public static string Title_Events {
            get {
                return ResourceManager.GetString("Title_Events", resourceCulture);
            }
        }
        

        public static string Title_ExpireIn {
            get {
                return ResourceManager.GetString("Title_ExpireIn", resourceCulture);
            }
        }
        

        public static string Title_FreeLicenses {
            get {
                return ResourceManager.GetString("Title_FreeLicenses", resourceCulture);
            }
        }
        

        public static string Title_LastRequest {
            get {
                return ResourceManager.GetString("Title_LastRequest", resourceCulture);
            }
        }
        

        public static string Title_LatestEvents {
            get {
                return ResourceManager.GetString("Title_LatestEvents", resourceCulture);
            }
        }
        

        public static string Title_Level {
            get {
                return ResourceManager.GetString("Title_Level", resourceCulture);
            }
        }
        

        public static string Title_LicensesAvailable {
            get {
                return ResourceManager.GetString("Title_LicensesAvailable", resourceCulture);
            }
        }
        

        public static string TITLE_LicenseType {
            get {
                return ResourceManager.GetString("TITLE_LicenseType", resourceCulture);
            }
        }
        

        public static string TITLE_LicenseUsage {
            get {
                return ResourceManager.GetString("TITLE_LicenseUsage", resourceCulture);
            }
        }
        

        public static string Title_LinkText {
            get {
                return ResourceManager.GetString("Title_LinkText", resourceCulture);
            }
        }
        

        public static string Title_loading {
            get {
                return ResourceManager.GetString("Title_loading", resourceCulture);
            }
        }
        

        public static string Title_Message {
            get {
                return ResourceManager.GetString("Title_Message", resourceCulture);
            }
        }
        

        public static string Title_Module {
            get {
                return ResourceManager.GetString("Title_Module", resourceCulture);
            }
        }
        

        public static string Title_Never {
            get {
                return ResourceManager.GetString("Title_Never", resourceCulture);
            }
        }
        

        public static string Title_NextExpiration {
            get {
                return ResourceManager.GetString("Title_NextExpiration", resourceCulture);
            }
        }
        

        public static string Title_NoValidSubscription {
            get {
                return ResourceManager.GetString("Title_NoValidSubscription", resourceCulture);
            }
        }
        

        public static string Title_overdue {
            get {
                return ResourceManager.GetString("Title_overdue", resourceCulture);
            }
        }
        

        public static string Title_Server {
            get {
                return ResourceManager.GetString("Title_Server", resourceCulture);
            }
        }
        

        public static string Title_ServerDataTable {
            get {
                return ResourceManager.GetString("Title_ServerDataTable", resourceCulture);
            }
        }
        

        public static string Title_ServerOverview {
            get {
                return ResourceManager.GetString("Title_ServerOverview", resourceCulture);
            }
        }
        

        public static string TITLE_Subscription {
            get {
                return ResourceManager.GetString("TITLE_Subscription", resourceCulture);
            }
        }
        

        public static string Title_TechnicalInformation {
            get {
                return ResourceManager.GetString("Title_TechnicalInformation", resourceCulture);
            }
        }
        

        public static string Title_DalroToAnnualUser {
            get {
                return ResourceManager.GetString("Title_DalroToAnnualUser", resourceCulture);
            }
        }
        

        public static string Title_DalroToLicenseHeader {
            get {
                return ResourceManager.GetString("Title_DalroToLicenseHeader", resourceCulture);
            }
        }
        

        public static string Title_DalroToLogo {
            get {
                return ResourceManager.GetString("Title_DalroToLogo", resourceCulture);
            }
        }
        

        public static string Title_DalroToNo_licenses {
            get {
                return ResourceManager.GetString("Title_DalroToNo_licenses", resourceCulture);
            }
        }
        

        public static string Title_DalroToPremiumAnnualUser {
            get {
                return ResourceManager.GetString("Title_DalroToPremiumAnnualUser", resourceCulture);
            }
        }
        

        public static string Title_DalroToPremiumLicenseHeader {
            get {
                return ResourceManager.GetString("Title_DalroToPremiumLicenseHeader", resourceCulture);
            }
        }
        

        public static string Title_DalroToPremiumUser {
            get {
                return ResourceManager.GetString("Title_DalroToPremiumUser", resourceCulture);
            }
        }
        

        public static string Title_DalroToUser {
            get {
                return ResourceManager.GetString("Title_DalroToUser", resourceCulture);
            }
        }
        

        public static string Title_This {
            get {
                return ResourceManager.GetString("Title_This", resourceCulture);
            }
        }
        

        public static string Title_Today {
            get {
                return ResourceManager.GetString("Title_Today", resourceCulture);
            }
        }
        

        public static string Title_Tomorrow {
            get {
                return ResourceManager.GetString("Title_Tomorrow", resourceCulture);
            }
        }
        

        public static string Title_URL {
            get {
                return ResourceManager.GetString("Title_URL", resourceCulture);
            }
        }
        

        public static string Title_UsedLicenses {
            get {
                return ResourceManager.GetString("Title_UsedLicenses", resourceCulture);
            }
        }
        

        public static string Title_UsedLicensesBlocked {
            get {
                return ResourceManager.GetString("Title_UsedLicensesBlocked", resourceCulture);
            }
        }
        

        public static string Title_UsedLicensesNotBlocked {
            get {
                return ResourceManager.GetString("Title_UsedLicensesNotBlocked", resourceCulture);
            }
        }
        

        public static string Title_UsefulRessources {
            get {
                return ResourceManager.GetString("Title_UsefulRessources", resourceCulture);
            }
        }
        

        public static string Title_Week {
            get {
                return ResourceManager.GetString("Title_Week", resourceCulture);
            }
        }
        

        public static string Title_Weeks {
            get {
                return ResourceManager.GetString("Title_Weeks", resourceCulture);
            }
        }
        

        public static string Top5Apps_ChartTitle {
            get {
                return ResourceManager.GetString("Top5Apps_ChartTitle", resourceCulture);
            }
        }
        

        public static string Top5OSVersons_ChartTitle {
            get {
                return ResourceManager.GetString("Top5OSVersons_ChartTitle", resourceCulture);
            }
        }
    }
}
