namespace CCSAdminFramework.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// A settings model for XmlSerializer. Each XmlElement attribute pins the element name, so
    /// renaming a property would not change the XML it reads or writes.
    /// </summary>
    public class CPSettingsModel
    {
        [XmlElement("JavaScriptInfoLoggingEnabled")]
        public bool JavaScriptInfoLoggingEnabled { get; set; }

        [XmlElement("JavaScriptTraceLoggingEnabled")]
        public bool JavaScriptTraceLoggingEnabled { get; set; }

        [XmlElement("SharePointConnectorEnabled")]
        public bool SharePointConnectorEnabled { get; set; }

        [XmlElement("Version")]
        public string Version { get; set; }
    }
}
