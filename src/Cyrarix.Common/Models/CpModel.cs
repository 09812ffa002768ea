/*
 * XmlSerializer model of the control panel catalogue: apps, aspects, gadgets and modules as lists
 * under the CPModel root. Lists start empty, so an element absent from the file leaves an empty
 * list, not null. Properties marked XmlIgnore are neither read nor written and stay null or empty
 * until set in code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cyrarix.Common.Models
{
    /// <summary>
    /// The control panel catalogue (tpscp.xml). Module, DisplayName and the aspects' app lists
    /// are linked by ConfigurationService after loading.
    /// </summary>
    [XmlRoot("CPModel")]
    public class CpModel
    {
        public List<App> Apps { get; set; } = new List<App>();
        public List<CpAspectModel> Aspects { get; set; } = new List<CpAspectModel>();
        public List<Gadget> Gadgets { get; set; } = new List<Gadget>();
        public List<Module> Modules { get; set; } = new List<Module>();
    }

    public class App
    {
        /// <summary>
        /// ModuleId is what the file holds; the Module object below is not serialized.
        /// </summary>
        public string ModuleId { get; set; }
        public string DisplayName { get; set; }
        [XmlIgnore]
        public Module Module { get; set; }
        /// <summary>
        /// DisplayNames holds per-language names next to the single DisplayName string.
        /// </summary>
        public List<DisplayNameModel> DisplayNames { get; set; } = new List<DisplayNameModel>();
        public List<string> AspectIds { get; set; } = new List<string>();
    }

    public class CpAspectModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ModuleId { get; set; }
        public string DisplayName { get; set; }
        [XmlIgnore]
        public Module Module { get; set; }
        public List<DisplayNameModel> DisplayNames { get; set; } = new List<DisplayNameModel>();
        /// <summary>
        /// Apps is not serialized, so after loading it is empty until it is filled in code.
        /// </summary>
        [XmlIgnore]
        public List<App> Apps { get; set; } = new List<App>();
    }

    public class Gadget
    {
        public string ModuleId { get; set; }
        [XmlIgnore]
        public Module Module { get; set; }
    }

    public class Module
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// A display name in one language.
    /// </summary>
    public class DisplayNameModel
    {
        public string TwoLetterIsoLanguageName { get; set; }
        public string Value { get; set; }
    }
}
