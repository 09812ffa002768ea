using System.Collections.Generic;

namespace Cyrarix.Common.Models.FarmManagement
{
    /// <summary>
    /// The event log sync service: its Windows account and its settings.
    /// </summary>
    public class EventLogSyncServiceModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string StartName { get; set; }
        public string Password { get; set; }
        public string DatabaseMainConnectionString { get; set; }

        /// <summary>
        /// In minutes.
        /// </summary>
        public string SyncInterval { get; set; }

        public string ChunkingSize { get; set; }
        public List<string> MachineNames { get; set; } = new List<string>();
    }

    /// <summary>
    /// The database sync service's Windows account.
    /// </summary>
    public class DBSyncServiceModel
    {
        public string StartName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The state of the farm's Windows services, or one event log entry.
    /// </summary>
    public class EventLogEntriesModel
    {
        public string EventlogSyncServiceStatus { get; set; }
        public string DBSyncServiceStatus { get; set; }
        public string MailServiceStatus { get; set; }
        public string PublishingServiceStatus { get; set; }
        public string AirPrintServiceStatus { get; set; }

        public string MachineName { get; set; }
        public string Level { get; set; }
        public string Period { get; set; }
        public string Time { get; set; }
        public string Date { get; set; }
        public string ModuleName { get; set; }
        public string Source { get; set; }
        public long InstanceID { get; set; }
        public string TaskCategory { get; set; }
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// A licence server of the farm.
    /// </summary>
    public class FarmManagementServer
    {
        public Enums.ServerTyp ServerTyp { get; set; }
        public Services.Models.LicenseServer Server { get; set; }
    }
}
