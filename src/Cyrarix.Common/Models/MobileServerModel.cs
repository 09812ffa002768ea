namespace Cyrarix.Common.Models
{
    /// <summary>
    /// The mobile print server registration.
    /// </summary>
    public class MobileServerModel
    {
        public string ExternalUrl { get; set; }
        public string EMail { get; set; }
        public string CbRoot { get; set; }
        public string LicenseType { get; set; }
        public int Step { get; set; }
    }
}
