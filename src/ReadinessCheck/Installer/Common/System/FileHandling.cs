/*
 * Performs installer file tasks: scheduling a file for deletion at reboot, finding a file in a
 * directory tree, editing assembly binding redirects in a .NET machine.config, replacing text in a
 * file and writing an embedded DLL to disk. The two machine.config methods load the XML and map
 * the prefix bind to the asm.v1 namespace. They then let the private CheckNode and AddNode, or
 * RemoveNode, change the tree in memory, and save it back to the same path. Every bool method
 * turns an exception into a logged error and a false result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Installer.Common.Native;
using Installer.Common.Objects;
using Installer.Common.Properties;

namespace Installer.Common.System
{
    public class FileHandling
    {
        /// <summary>
        /// Mark file for deletion after the next System reboot. This does not delete the file!
        /// The file has to be deleted manually or the System has to be rebooted
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool MarkFileForDeletion(string file)
        {
            try
            {
                // A null destination with the delay-until-reboot flag only registers the file for
                // deletion at the next restart. The native result is returned as is, so a native
                // failure gives false without any log entry.
                return NativeMethods.MoveFileEx(file, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Search in a directory and it's subdirectories for a file
        /// </summary>
        /// <param name="path">Absolute path</param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetFileFromDirectory(string path, string fileName)
        {
            // fileName doubles as the search pattern; an exception from GetFiles itself, such as a
            // missing directory, is not caught here and reaches the caller.
            foreach (var file in Directory.GetFiles(path, fileName, SearchOption.AllDirectories))
            {
                try
                {
                    // Keeps only files whose own name equals fileName, ignoring case; if fileName
                    // holds a wildcard, no file passes this check and the method returns empty.
                    if (Path.GetFileName(file).Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return file;
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex.Message);
                }
            }

            // No match gives an empty string, not null, so callers must test for empty.
            return string.Empty;
        }

        /// <summary>
        /// Removal of runtime node in machine.config for given dll if available
        /// Example:
        /// FileHandling.RemoveRuntimeEntryFromMachineConfig(
        ///                     "System.Management",
        ///                     "b03f5f7f11d50a3a",
        ///                     null,
        ///                     "1.0.5000.0",
        ///                     @"C:\Windows\Microsoft.NET\Framework64\v2.0.50727\CONFIG\machine.config");
        /// </summary>
        /// <param name="identityName"></param>
        /// <param name="publicKeyToken"></param>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <param name="configFilePath"></param>
        public static bool RemoveRuntimeEntryFromMachineConfig(string identityName, string publicKeyToken, string oldVersion, string newVersion, string configFilePath = null)
        {
            try
            {
                // With no path given, the machine.config of the runtime this process runs on is
                // edited.
                if (string.IsNullOrEmpty(configFilePath)) 
                {
                    Logging.LogWarn($"ConfigFilePath is empty. Using {RuntimeEnvironment.SystemConfigurationFile}");
                    configFilePath = RuntimeEnvironment.SystemConfigurationFile;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFilePath);

                // Check if existing node runtime exists
                var runtimeXmlElement = xmlDoc.SelectSingleNode("/configuration/runtime") as XmlElement;
                // Without a runtime element there can be no binding redirect to remove, so this
                // counts as success and the file is left unsaved.
                if (runtimeXmlElement == null)
                {
                    Logging.LogInfo("Runtime node does not exist.");
                    return true;
                }

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // assemblyBinding and its children live in this namespace, so XPath can only reach
                // them through a mapped prefix.
                nsmgr.AddNamespace("bind", "urn:schemas-microsoft-com:asm.v1");

                // RemoveNode removes at most one matching entry; when nothing matches, the
                // document is unchanged.
                RemoveNode(xmlDoc, nsmgr, identityName, publicKeyToken, oldVersion, newVersion);

                // The file is written back even when RemoveNode found nothing to remove.
                xmlDoc.Save(configFilePath);
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adding of runtime node for given assembly into machine.config
        /// Example:
        /// FileHandling.AddRuntimeEntryToMachineConfig(
        ///                    "System.Management",
        ///                    "b03f5f7f11d50a3a",
        ///                    null,
        ///                    "1.0.5000.0",
        ///                    @"C:\Windows\Microsoft.NET\Framework64\v2.0.50727\CONFIG\machine.config");
        /// </summary>
        /// <param name="identityName"></param>
        /// <param name="publicKeyToken"></param>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <param name="configFilePath"></param>
        public static bool AddRuntimeEntryToMachineConfig(string identityName, string publicKeyToken, string oldVersion, string newVersion, string configFilePath)
        {
            try
            {
                // Same fallback as the remove method: an empty path means the running runtime's
                // machine.config.
                if (string.IsNullOrEmpty(configFilePath)) 
                {
                    Logging.LogWarn($"ConfigFilePath is empty. Using {RuntimeEnvironment.SystemConfigurationFile}");
                    configFilePath = RuntimeEnvironment.SystemConfigurationFile;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configFilePath);

                // Check if existing node runtime exists
                var runtimeXmlElement = xmlDoc.SelectSingleNode("/configuration/runtime") as XmlElement;
                if (runtimeXmlElement == null)
                {
                    Logging.LogInfo("Creating runtime node.");
                    // If the document has no configuration root, the cast yields null and the call
                    // throws; the catch below turns that into false.
                    runtimeXmlElement = (xmlDoc.SelectSingleNode("/configuration") as XmlElement).AppendChild(xmlDoc.CreateElement("runtime")) as XmlElement;
                }

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("bind", "urn:schemas-microsoft-com:asm.v1");

                XmlElement assemblyBindingElement;
                // The search covers the whole document, so the first assemblyBinding is used even
                // if it sits outside this runtime element.
                var assemblyBindingNode = xmlDoc.SelectSingleNode("//bind:assemblyBinding", nsmgr);
                if (assemblyBindingNode == null)
                {
                    Logging.LogInfo("Creating assemblyBinding node.");
                    // A new assemblyBinding is created in the asm.v1 namespace so that the bind:
                    // XPath queries in CheckNode and RemoveNode can find it.
                    assemblyBindingElement = runtimeXmlElement.AppendChild(xmlDoc.CreateElement("assemblyBinding", nsmgr.LookupNamespace("bind"))) as XmlElement;
                    assemblyBindingElement.SetAttribute("xmlns", "urn:schemas-microsoft-com:asm.v1");
                }
                else
                {
                    assemblyBindingElement = xmlDoc.SelectSingleNode("//bind:assemblyBinding", nsmgr) as XmlElement;
                }

                // CheckNode returns true only when it appended an entry, so the file is saved only
                // then. A false result therefore means either that an identical entry already
                // exists or that an error occurred.
                if (CheckNode(xmlDoc, assemblyBindingElement, nsmgr, identityName, publicKeyToken, oldVersion, newVersion))
                {
                    xmlDoc.Save(configFilePath);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decides whether to append a redirect. It returns false when an identity with the same
        /// name and token already has a bindingRedirect with the same old and new versions;
        /// otherwise it calls AddNode and returns true.
        /// </summary>
        private static bool CheckNode(XmlDocument xmlDoc, XmlElement parentNode, XmlNamespaceManager nsmgr, string assemblyName, string assemblyPublicKeyToken, string bindingRedirectOldVersion, string bindingRedirectNewVersion)
        {
            // The query spans every assemblyBinding in the document, not only parentNode, so
            // matches anywhere prevent a duplicate.
            var xmlNodes = xmlDoc.SelectNodes($"//bind:assemblyBinding/bind:dependentAssembly/bind:assemblyIdentity[@name='{assemblyName}']", nsmgr);
            if (0 < xmlNodes.Count)
            {
                bool returnValue = false;
                foreach (XmlNode node in xmlNodes)
                {
                    var currentElement = node as XmlElement;

                    // Any identity with this name, token and redirect sets the flag, so the new
                    // entry is appended only when no exact match exists.
                    if (currentElement.HasAttribute("name") && currentElement.GetAttribute("name") == assemblyName &&
                        currentElement.HasAttribute("publicKeyToken") && currentElement.GetAttribute("publicKeyToken") == assemblyPublicKeyToken)
                    {
                        // The redirect is looked up among the siblings of the identity, that is
                        // inside the same dependentAssembly.
                        var bindingRedirectElement = node.ParentNode.SelectSingleNode($"bind:bindingRedirect[@oldVersion='{bindingRedirectOldVersion}']", nsmgr) as XmlElement;
                        if (bindingRedirectElement != null &&
                        bindingRedirectElement.HasAttribute("oldVersion") && bindingRedirectElement.GetAttribute("oldVersion") == bindingRedirectOldVersion &&
                        bindingRedirectElement.HasAttribute("newVersion") && bindingRedirectElement.GetAttribute("newVersion") == bindingRedirectNewVersion)
                        {
                            // Example: an existing entry for name X with token T redirects 1.0 to
                            // 2.0. A call with newVersion 3.0 never sets the flag, so a second
                            // dependentAssembly for X is appended and the old one is kept.
                            returnValue = true;
                        }
                    }
                }

                if (!returnValue)
                {
                    AddNode(xmlDoc, parentNode, nsmgr, assemblyName, assemblyPublicKeyToken, bindingRedirectOldVersion, bindingRedirectNewVersion);
                    return true;
                }

                return false;
            }
            else
            {
                // No identity carries this name at all, so the entry is appended without further
                // checks.
                AddNode(xmlDoc, parentNode, nsmgr, assemblyName, assemblyPublicKeyToken, bindingRedirectOldVersion, bindingRedirectNewVersion);
                return true;
            }
        }

        /// <summary>
        /// Appends one dependentAssembly to the end of parentNode. It holds an assemblyIdentity
        /// with name, token and a neutral culture, and a bindingRedirect with both versions, all in
        /// the asm.v1 namespace.
        /// </summary>
        private static void AddNode(XmlDocument xmlDoc, XmlElement parentNode, XmlNamespaceManager nsmgr, string assemblyName, string assemblyPublicKeyToken, string bindingRedirectOldVersion, string bindingRedirectNewVersion)
        {
            var dependentAssemblyElement = parentNode.AppendChild(xmlDoc.CreateElement("dependentAssembly", nsmgr.LookupNamespace("bind"))) as XmlElement;

            var assemblyIdentityElement = dependentAssemblyElement.AppendChild(xmlDoc.CreateElement("assemblyIdentity", nsmgr.LookupNamespace("bind"))) as XmlElement;
            assemblyIdentityElement.SetAttribute("name", assemblyName);
            assemblyIdentityElement.SetAttribute("publicKeyToken", assemblyPublicKeyToken);
            assemblyIdentityElement.SetAttribute("culture", "neutral");

            var bindingRedirectElement = dependentAssemblyElement.AppendChild(xmlDoc.CreateElement("bindingRedirect", nsmgr.LookupNamespace("bind"))) as XmlElement;
            bindingRedirectElement.SetAttribute("oldVersion", bindingRedirectOldVersion);
            bindingRedirectElement.SetAttribute("newVersion", bindingRedirectNewVersion);
        }

        /// <summary>
        /// Removes the first dependentAssembly whose identity name, token and redirect versions all
        /// equal the arguments; all other entries are left untouched.
        /// </summary>
        private static void RemoveNode(XmlDocument xmlDoc, XmlNamespaceManager nsmgr, string assemblyName, string assemblyPublicKeyToken, string bindingRedirectOldVersion, string bindingRedirectNewVersion)
        {
            var xmlNodes = xmlDoc?.SelectNodes($"//bind:assemblyBinding/bind:dependentAssembly/bind:assemblyIdentity[@name='{assemblyName}']", nsmgr);
            if (0 < xmlNodes.Count)
            {
                foreach (XmlNode node in xmlNodes)
                {
                    var currentElement = node as XmlElement;

                    if (currentElement.HasAttribute("name") && currentElement.GetAttribute("name") == assemblyName &&
                        currentElement.HasAttribute("publicKeyToken") && currentElement.GetAttribute("publicKeyToken") == assemblyPublicKeyToken)
                    {
                        var parentNode = node?.ParentNode;
                        // The redirect must sit in the same dependentAssembly as the matching
                        // identity, and both of its version attributes must be equal.
                        var bindingRedirectElement = parentNode.SelectSingleNode($"bind:bindingRedirect[@oldVersion='{bindingRedirectOldVersion}']", nsmgr) as XmlElement;
                        if (bindingRedirectElement != null &&
                            bindingRedirectElement.HasAttribute("oldVersion") && bindingRedirectElement.GetAttribute("oldVersion") == bindingRedirectOldVersion &&
                            bindingRedirectElement.HasAttribute("newVersion") && bindingRedirectElement.GetAttribute("newVersion") == bindingRedirectNewVersion)
                        {
                            // The assemblyBinding that actually holds this dependentAssembly.
                            var assemblyBindingNode = parentNode.ParentNode;

                            // ChildNodes counts every child, comment nodes included. When this
                            // dependentAssembly is the only child, the whole assemblyBinding is
                            // removed so no empty element is left behind.
                            if (assemblyBindingNode.ChildNodes.Count != 1)
                            {
                                assemblyBindingNode.RemoveChild(parentNode);
                            }
                            else
                            {
                                assemblyBindingNode.ParentNode.RemoveChild(assemblyBindingNode);
                            }

                            // Returning after the first removal means that, of two identical
                            // entries, only the first is deleted.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replace a string with a new string in a given file
        /// </summary>
        /// <param name="stringToReplace">String within the file which should be replaced</param>
        /// <param name="newString">String which should replace the currently one</param>
        /// <param name="filePath">Absolute path of the file</param>
        /// <returns></returns>
        public static bool ReplaceStringInFile(string stringToReplace, string newString, string filePath)
        {
            try
            {
                // The whole file is read into memory, and every occurrence is replaced using an
                // ordinal match. WriteAllText without an encoding writes UTF-8. An empty or null
                // stringToReplace makes Replace throw, which gives false.
                File.WriteAllText(filePath, File.ReadAllText(filePath).Replace(stringToReplace, newString));
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Extracts/Writes the TPPVLUtils.dll to a given path
        /// </summary>
        /// <param name="path">Absolute path where to extract the dll</param>
        /// <returns></returns>
        public static bool ExtractTPPVLUtils(string path)
        {
            try
            {
                // Writes the embedded resource bytes over any existing file of that name; the
                // target directory must already exist.
                File.WriteAllBytes(Path.Combine(path, "TPPVLUtils.dll"), Resources.TPPVLUtils);
                Logging.LogInfo($"Successfully extracted TPPVLUtils to {path}");
                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }
    }
}
