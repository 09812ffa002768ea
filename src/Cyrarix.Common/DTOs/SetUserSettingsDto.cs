namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Only the values that are set are changed on the server.
    /// </summary>
    public class SetUserSettingsDto
    {
        public bool? Enabled { get; set; }
        public bool? MobilePrintEnabled { get; set; }
        public string EMail { get; set; }
    }
}
