/*
 * Finds or creates an AD LDS (ADAM) instance on the local machine and brings its schema up to a
 * requested version. ManageInstance drives the flow: it checks its arguments and the installation
 * registry key, then locates ldifde.exe. It looks for the instance by name among the ADAM_
 * services that answer over LDAP, or else writes an answer file and runs the installer. Finally it
 * runs ldifde over numbered LDF scripts. The Ldifde and Adaminstall paths and the resulting
 * Instance are held on the object, so CollectTools has to run before ApplySchema.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using Installer.Common.System;
using Microsoft.Win32;

namespace Installer.Common.ActiveDirectory
{
    public class LightweightDirectoryServices
    {
        /// <summary>
        /// Registry key under HKLM whose presence marks an ADAM/AD LDS installation; its
        /// InstanceInstaller value supplies the installer path read into Adaminstall.
        /// </summary>
        private const string adamSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\ADAM_Shared";

        /// <summary>
        /// Returns false when a required argument is missing, no installation is found or an ldifde
        /// run fails, and true once the scripts up to schemaVersion are applied. The optional
        /// ports, folders and administrator are used only when a new instance is created; an
        /// existing instance keeps its own settings. Exceptions from installation or registry
        /// access reach the caller, and the finally block still runs LogStop.
        /// </summary>
        public bool ManageInstance(string machineName, string instanceName, string partitionName, string ldfScriptDirectory, int schemaVersion, string instanceDescription, string administrator, string ldapPort = null, string ldapSSLPort = null, string dataFilePath = null, string logFilePath = null)
        {
            bool instanceExists = false;

            Logging.LogStart();

            try
            {
                // Only these four arguments are required; administrator, instanceDescription and
                // the optional values may be empty.
                if (string.IsNullOrEmpty(machineName))
                {
                    Logging.LogError(string.Format("The argument '{0}' is null or empty.", nameof(machineName)));
                    return false;
                }

                if (string.IsNullOrEmpty(instanceName))
                {
                    Logging.LogError(string.Format("The argument '{0}' is null or empty.", nameof(instanceName)));
                    return false;
                }

                if (string.IsNullOrEmpty(partitionName))
                {
                    Logging.LogError(string.Format("The argument '{0}' is null or empty.", nameof(partitionName)));
                    return false;
                }

                if (string.IsNullOrEmpty(ldfScriptDirectory))
                {
                    Logging.LogError(string.Format("The argument '{0}' is null or empty.", nameof(ldfScriptDirectory)));
                    return false;
                }

                if (!ValidateInstallation())
                {
                    return false;
                }

                // Has to come before ApplySchema, which is handed the Ldifde path this call sets.
                CollectTools();

                GetValidInstances();

                Instance existingInstance;
                // Matching uses the long instance name read from each service's Parameters key,
                // ignoring case.
                if (CheckIfInstanceExists(instanceName, out existingInstance))
                {
                    Logging.LogInfo(string.Format("Using existing instance {0}.", instanceName));
                    Instance = existingInstance;
                    instanceExists = true;
                }
                else
                {
                    Logging.LogInfo(string.Format("Creating new instance {0}.", instanceName));
                    // CreateInstance throws when adaminstall.exe fails, so reaching the next
                    // statement means the instance was installed.
                    Instance = CreateInstance(instanceName, partitionName, administrator, ldapPort, ldapSSLPort, dataFilePath, logFilePath);
                }

                // try to retrieve ldap port from registry if it is still empty
                if (string.IsNullOrEmpty(Instance.LDAPPort))
                {
                    // A new instance created without ldapPort has an empty LDAPPort, because
                    // PrepareInstance leaves ports empty. The port the installer chose is then
                    // read from the service's Parameters key, or the text "not set" is used if
                    // that value is absent.
                    string registryPath = $@"SYSTEM\CurrentControlSet\Services\ADAM_{Instance.Name}\Parameters";
                    Instance.LDAPPort = Registry.LocalMachine.OpenSubKey(registryPath).GetValue("Port LDAP", "not set").ToString();
                }

                // Runs for both new and existing instances and replays every script set from
                // version 4 up to schemaVersion.
                if (!ApplySchema(Ldifde, machineName, Instance, ldfScriptDirectory, schemaVersion))
                {
                    return false;
                }

                // Set instance description if given; applies only to a newly created instance.
                if (!string.IsNullOrEmpty(instanceDescription) && !instanceExists)
                {
                    // The description is written to the instance's service key, which is opened
                    // with write access.
                    string serviceName = string.Format(@"SYSTEM\CurrentControlSet\Services\ADAM_{0}", instanceName);
                    Registry.LocalMachine.OpenSubKey(serviceName, true).SetValue("Description", instanceDescription, RegistryValueKind.String);
                }

                return true;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Checks only that the ADAM_Shared key exists, not its InstanceInstaller value.
        /// </summary>
        private static bool ValidateInstallation()
        {
            Logging.LogStart();

            try
            {
                if (RegistryEx.CheckIfRegistryKeyExists(adamSubKey, Registry.LocalMachine))
                {
                    Logging.LogInfo("ADAM/ADLDS installation found.");
                    return true;
                }
                else
                {
                    Logging.LogInfo("ADAM/ADLDS installation not found.");
                    return false;
                }
            }
            finally
            {
                Logging.LogStop();
            }
        }

        private void CollectTools()
        {
            Logging.LogStart();

            try
            {
                // Find the ldifde tool, which is required for applying the LDAP schema.
                Ldifde = Path.Combine(Path.GetDirectoryName(Adaminstall), "ldifde.exe");

                // When no ldifde.exe sits beside the installer, the copy in the system directory
                // is used instead.
                if (!File.Exists(Ldifde))
                {
                    Ldifde = Path.Combine(Environment.SystemDirectory, "ldifde.exe");
                }

                Logging.LogInfo(String.Format("InstanceInstaller: '{0}'", Adaminstall));
                Logging.LogInfo(String.Format("LDIFde: '{0}'", Ldifde));
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Builds one Instance per "ADAM_" service on this machine that answers on its LDAP port;
        /// services whose RootDSE cannot be read are skipped.
        /// </summary>
        private static List<Instance> GetValidInstances()
        {
            Logging.LogStart();

            try
            {
                List<Instance> result = new List<Instance>();

                // Enumerates every service on the local machine; only those whose names start with
                // ADAM_ are examined.
                foreach (ServiceController service in ServiceController.GetServices(Environment.MachineName))
                {
                    if (service.ServiceName.StartsWith("ADAM_"))
                    {
                        string registryPath = string.Format(@"SYSTEM\CurrentControlSet\Services\{0}\Parameters", service.ServiceName);

                        string ldapPort;
                        string sslPort;
                        string instanceName;

                        using (RegistryKey parametersKey = Registry.LocalMachine.OpenSubKey(registryPath, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            // With no Parameters key, parametersKey is null and the "?." chain leaves
                            // all three values null instead of using the defaults.
                            instanceName = parametersKey?.GetValue("Long instance name", string.Empty, RegistryValueOptions.None).ToString();
                            // Missing port values default to 389 and 443, and both are kept as
                            // strings.
                            ldapPort = parametersKey?.GetValue("Port LDAP", 389, RegistryValueOptions.None).ToString();
                            sslPort = parametersKey?.GetValue("Port SSL", 443, RegistryValueOptions.None).ToString();
                        }

                        // Query the instance via its LDAP port.
                        Instance instance = GetInstance(Environment.MachineName, ldapPort);

                        // A null result means binding to RootDSE raised a COMException, so that
                        // service is left out of the list.
                        if (instance != null)
                        {
                            // Name is taken from the long instance name value rather than the
                            // service name, so name lookups compare against this value.
                            instance.Name = instanceName;
                            instance.SSLPort = sslPort;
                            result.Add(instance);
                            Logging.LogInfo(String.Format("Found ADAM/ADLDS instance: {0}", instance.Name));
                        }
                    }
                }

                if (result.Count == 0)
                {
                    Logging.LogInfo("No valid ADAM/ADLDS instance found.");
                }

                return result;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Binds to RootDSE on the given port and fills Partitions, NewPartitionName and
        /// SchemaVersion, leaving Name and SSLPort to the caller. Returns null only when a
        /// COMException is raised. A failure while reading the schema version is logged and leaves
        /// SchemaVersion at 0.
        /// </summary>
        private static Instance GetInstance(string machineName, string ldapPort)
        {
            Logging.LogStart();

            try
            {
                Instance instance = new Instance();
                instance.LDAPPort = ldapPort;

                string path = string.Format("LDAP://{0}:{1}/RootDSE", machineName, instance.LDAPPort);
                Logging.LogInfo(string.Format("ADAM path = {0}", path));

                using (DirectoryEntry de = new DirectoryEntry(path))
                {
                    // GetValues casts the raw value without a presence check, so the attribute is
                    // tested here first.
                    if (de.Properties.Contains("namingContexts"))
                    {
                        instance.Partitions = GetValues(de, "namingContexts");
                    }

                    foreach (string partition in instance.Partitions)
                    {
                        // The entry is lower-cased before the test, so both DC= and dc= match.
                        // With contexts CN=Schema,…, CN=Configuration,… and DC=App,DC=Local, only
                        // the last one matches and becomes NewPartitionName.
                        if (partition.ToLower().StartsWith("dc="))
                        {
                            Logging.LogInfo(string.Format("Partition = {0}", partition));
                            instance.NewPartitionName = partition; // last applicable DC partition is used
                        }
                    }

                    // Stays 0 when the search throws, for example when the partition holds no
                    // version object.
                    int schemaVersion = 0;

                    try
                    {
                        schemaVersion = GetSchemaVersion(machineName, instance.LDAPPort, instance.NewPartitionName);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex.Message);
                    }

                    instance.SchemaVersion = schemaVersion;

                    return instance;
                }
            }
            catch (COMException ex)
            {
                Logging.LogError(ex.Message);
                return null;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Returns the version from the first DalroTo-Version object that has the attribute, 0 if
        /// none has it, and throws when no such object exists.
        /// </summary>
        private static int GetSchemaVersion(string hostName, string ldapPort, string partitionName)
        {
            Logging.LogStart();

            try
            {
                // Searches under the partition that GetInstance picked, on the same host and port.
                using (DirectoryEntry de = new DirectoryEntry(string.Format("LDAP://{0}:{1}/{2}", hostName, ldapPort, partitionName)))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(de))
                    {
                        searcher.Filter = "(&(objectClass=DalroTo-Version)(CN=*))";

                        using (SearchResultCollection searchResults = searcher.FindAll())
                        {
                            if (searchResults.Count == 0)
                            {
                                throw new Exception("No DalroTo-Version found.");
                            }

                            foreach (SearchResult searchResult in searchResults)
                            {
                                using (DirectoryEntry versionEntry = searchResult.GetDirectoryEntry())
                                {
                                    if (versionEntry.Properties.Contains("DalroTo-SchemaVersion"))
                                    {
                                        // The attribute value is cast straight to int, so the
                                        // directory must return it as an integer.
                                        return (int)versionEntry.Properties["DalroTo-SchemaVersion"].Value;
                                    }
                                }
                            }

                            return 0;
                        }
                    }
                }
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Builds the instance settings, runs adaminstall.exe with a generated answer file and
        /// returns the settings used. Throws when the name is already taken or the installer exits
        /// with a non-zero code. The thrown message carries the installer's error text from the
        /// ADAM_Installer_Results registry key, or "Unknown Error." when that value is absent.
        /// </summary>
        private Instance CreateInstance(string instanceName, string partitionName, string administrator = null, string ldapPort = null, string ldapSSLPort = null, string dataFilePath = null, string logFilePath = null)
        {
            Logging.LogStart();

            try
            {
                Instance instance;
                // Repeats the existence check made by ManageInstance, querying every ADAM_ service
                // again.
                if (CheckIfInstanceExists(instanceName, out instance))
                {
                    throw new Exception("The ADAM or ADLDS instance name already exists.");
                }

                // Defaults are set first and the caller's non-empty values overwrite them. So
                // LogFilePath keeps the default folder when only dataFilePath is given: passing
                // D:\Data still leaves the logs under the CommonApplicationData folder.
                instance = PrepareInstance(instanceName, partitionName);

                if (!string.IsNullOrEmpty(administrator))
                {
                    instance.AdministratorAccount = administrator;
                }

                if (!string.IsNullOrEmpty(ldapPort))
                {
                    Logging.LogInfo(string.Format("The argument 'ldapPort' is {0}.", ldapPort));
                    instance.LDAPPort = ldapPort;
                }

                if (!string.IsNullOrEmpty(ldapSSLPort))
                {
                    Logging.LogInfo(string.Format("The argument 'ldaSSLPort' is {0}.", ldapSSLPort));
                    instance.SSLPort = ldapSSLPort;
                }

                if (!string.IsNullOrEmpty(dataFilePath))
                {
                    Logging.LogInfo(string.Format("The argument 'dataFilePath' is {0}.", dataFilePath));
                    instance.DataFilePath = dataFilePath;
                }

                if (!string.IsNullOrEmpty(logFilePath))
                {
                    Logging.LogInfo(string.Format("The argument 'logFilePath' is {0}.", logFilePath));
                    instance.LogFilePath = logFilePath;
                }

                // GetTempFileName creates an empty file in the temp folder, which
                // CreateInstallationAnswerFile then overwrites.
                string answerFile = Path.GetTempFileName();
                CreateInstallationAnswerFile(answerFile, instance);

                // The quotes keep an answer file path that contains spaces in one argument.
                string arguments = string.Format(@"/answer:""{0}""", answerFile);

                var ph = new ProcessHandling(Path.GetDirectoryName(Adaminstall), Path.GetFileName(Adaminstall), arguments, false, string.Empty, ProcessWindowStyle.Hidden);

                string stdOut;
                string stdErr;

                // Only the returned exit code decides success; the captured output text is not
                // used here.
                int errorCode = ph.LaunchAnExecutable(out stdOut, out stdErr, true, true, false, true);

                // adaminstall.exe returns 0 on success, other values indicate a failure.
                if (!errorCode.Equals(0))
                {
                    Logging.LogError(string.Format("Creating ADAM/ADLDS instance failed with adaminstall.exe exit code: '{0}'.", errorCode));
                    throw new Exception(string.Format("Error {0}:{1}", errorCode, Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\ADAM_Installer_Results").GetValue("ADAMInstallErrorMessage", "Unknown Error.")));
                }

                // delete answer file
                try
                {
                    // A failed delete is only logged, so a locked temp file does not turn a
                    // successful install into an error.
                    File.Delete(answerFile);
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex.Message);
                }

                Logging.LogInfo(string.Format("Creating ADAM/ADLDS instance with adaminstall.exe exit code: '{0}'.", errorCode));

                return instance;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Compares with CurrentCultureIgnoreCase against the names read by GetValidInstances, and
        /// sets existingInstance to null when nothing matches.
        /// </summary>
        private static bool CheckIfInstanceExists(string instanceName, out Instance existingInstance)
        {
            if (GetValidInstances().Exists((Instance i) => i.Name.Equals(instanceName, StringComparison.CurrentCultureIgnoreCase)))
            {
                existingInstance = GetValidInstances().Find((Instance i) => i.Name.Equals(instanceName, StringComparison.CurrentCultureIgnoreCase));
                return true;
            }

            existingInstance = null;
            return false;
        }

        /// <summary>
        /// Defaults the administrator to the account the process runs as and the data and log
        /// folders to a per-instance folder. Ports stay empty, so the answer file omits them unless
        /// CreateInstance sets them.
        /// </summary>
        private static Instance PrepareInstance(string instanceName, string partitionName)
        {
            Logging.LogStart();

            try
            {
                Instance instance = new Instance();
                instance.Name = instanceName;
                instance.NewPartitionName = partitionName;
                instance.AdministratorAccount = GetCurrentlyLoggedonUserName();

                // A fresh Instance has empty paths, so this default is always applied here.
                if (string.IsNullOrEmpty(instance.DataFilePath))
                {
                    // Example: instance "Print" gets data files under
                    // CommonApplicationData\DalroTo\ADLDS\Print; log files default to the same
                    // folder.
                    instance.DataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format(@"DalroTo\ADLDS\{0}", instance.Name));
                }

                if (string.IsNullOrEmpty(instance.LogFilePath))
                {
                    instance.LogFilePath = instance.DataFilePath;
                }

                return instance;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        private static string GetCurrentlyLoggedonUserName()
        {
            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
            {
                return currentUser?.Name;
            }
        }

        /// <summary>
        /// Writes the [ADAMInstall] section that adaminstall.exe reads via /answer. Port lines are
        /// written only when set, and the partition and folder values are quoted. StreamWriter
        /// replaces any existing content of the file.
        /// </summary>
        private static void CreateInstallationAnswerFile(string filePath, Instance instance)
        {
            using (StreamWriter streamWriter = new StreamWriter(filePath))
            {
                streamWriter.WriteLine("[ADAMInstall]");
                // Unique asks for a separate, named instance rather than a replica of another one.
                streamWriter.WriteLine("InstallType=Unique");
                streamWriter.WriteLine("InstanceName={0}", instance.Name);

                if (!string.IsNullOrEmpty(instance.LDAPPort))
                {
                    streamWriter.WriteLine("LocalLDAPPortToListenOn={0}", instance.LDAPPort);
                }

                if (!string.IsNullOrEmpty(instance.SSLPort))
                {
                    streamWriter.WriteLine("LocalSSLPortToListenOn={0}", instance.SSLPort);
                }

                streamWriter.WriteLine("NewApplicationPartitionToCreate=\"{0}\"", instance.NewPartitionName);
                streamWriter.WriteLine("DataFilesPath=\"{0}\"", instance.DataFilePath);
                streamWriter.WriteLine("LogFilesPath=\"{0}\"", instance.LogFilePath);
                streamWriter.WriteLine("ShowOrHideProgressGUI=Hide");
                streamWriter.WriteLine("AddPermissionsToServiceAccount=Yes");
                streamWriter.WriteLine("Administrator={0}", instance.AdministratorAccount);
                streamWriter.WriteLine("ShowInAddRemovePrograms=Show");
            }
        }

        /// <summary>
        /// For each version i from 4 to schemaVersion, imports cc_schema_i.ldf, cc_instance_i.ldf
        /// and cc_config_i.ldf in that order and stops at the first failure. With schemaVersion 6
        /// that makes nine ldifde runs for versions 4, 5 and 6. A schemaVersion below 4 runs
        /// nothing and returns true. The instance's recorded SchemaVersion is not consulted.
        /// </summary>
        private static bool ApplySchema(string ldifdeExecutable, string machineName, Instance instance, string ldfScriptDirectory, int schemaVersion)
        {
            Logging.LogStart();

            try
            {
                // apply the scripts of every version from 4 up to [schemaVersion]
                for (var i = 4; i <= schemaVersion; i++)
                {
                    // apply schema
                    string scriptFilePath = Path.Combine(ldfScriptDirectory, string.Concat("cc_schema_", i, ".ldf"));

                    // In these ldifde arguments -s names host:port, -i imports, -f gives the file,
                    // -j . puts ldifde's own logs in the current folder, -v is verbose and -k
                    // keeps going past entries that already exist. -c replaces the
                    // CN=Schema,CN=Configuration,DC=X DN with the schema naming context. This
                    // format has no {3}, so the empty partition argument is unused.
                    if (!ApplyLdifScript(ldifdeExecutable, machineName, instance.LDAPPort, string.Empty, scriptFilePath, "-s {0}:{1} -i -f \"{2}\" -j . -v -k -c \"CN=Schema,CN=Configuration,DC=X\" \"#schemaNamingContext\""))
                    {
                        return false;
                    }

                    // apply instance
                    scriptFilePath = Path.Combine(ldfScriptDirectory, string.Concat("cc_instance_", i, ".ldf"));

                    // Here -c replaces DC=X with the instance's partition name, so the script's
                    // entries go into that partition.
                    if (!ApplyLdifScript(ldifdeExecutable, machineName, instance.LDAPPort, instance.NewPartitionName, scriptFilePath, "-s {0}:{1} -i -f \"{2}\" -j . -v -k -c \"DC=X\" \"{3}\""))
                    {
                        return false;
                    }

                    // apply configuration
                    scriptFilePath = Path.Combine(ldfScriptDirectory, string.Concat("cc_config_", i, ".ldf"));

                    // Here the script's CN=Configuration,DC=X DN is replaced with the partition
                    // name.
                    if (!ApplyLdifScript(ldifdeExecutable, machineName, instance.LDAPPort, instance.NewPartitionName, scriptFilePath, "-s {0}:{1} -i -f \"{2}\" -j . -v -k -c \"CN=Configuration,DC=X\" \"{3}\""))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        private static bool ApplyLdifScriptSchema(string ldifdeExecutable, string machineName, string port, string scriptFile)
        {
            Logging.LogStart();

            try
            {
                Logging.LogInfo(string.Format("Applying LDIF script file: {0}", scriptFile));

                string logFileName = Path.Combine(Path.GetTempPath(), string.Format("{0}.log", Path.GetFileNameWithoutExtension(scriptFile)));

                string stdOut;
                string stdErr;
                string arguments = string.Format("-s {0}:{1} -i -f \"{2}\" -j . -v -k -c \"CN=Schema,CN=Configuration,DC=X\" \"#schemaNamingContext\"", machineName, port, scriptFile);

                var ph = new ProcessHandling(Path.GetDirectoryName(ldifdeExecutable), Path.GetFileName(ldifdeExecutable), arguments, false, string.Empty, ProcessWindowStyle.Hidden);

                int errorCode = ph.LaunchAnExecutable(out stdOut, out stdErr, true, true, false, true);

                if (!errorCode.Equals(0))
                {
                    Logging.LogError(string.Format("Applying schema failed with ldifde.exe exit code: '{0}'.", errorCode));
                }

                WriteLdifdeLog(logFileName, stdErr);
                Logging.LogInfo(string.Format("Ldifde.exe exit code: '{0}'.", errorCode));
                return errorCode == 0;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Fills configurationStringFormat with host, port, script path and partition as {0} to
        /// {3}, runs ldifde hidden and returns true only for exit code 0. Its error output goes to
        /// a file named after the script in the temp folder: cc_config_5.ldf logs to
        /// cc_config_5.log, which is overwritten on each run.
        /// </summary>
        private static bool ApplyLdifScript(string ldifdeExecutable, string machineName, string port, string partitionName, string scriptFile, string configurationStringFormat)
        {
            Logging.LogStart();

            try
            {
                Logging.LogInfo(string.Format("Applying LDIF script file: {0}", scriptFile));

                string logFileName = Path.Combine(Path.GetTempPath(), string.Format("{0}.log", Path.GetFileNameWithoutExtension(scriptFile)));
                string arguments = string.Format(configurationStringFormat, machineName, port, scriptFile, partitionName);

                string stdOut;
                string stdErr;

                var ph = new ProcessHandling(Path.GetDirectoryName(ldifdeExecutable), Path.GetFileName(ldifdeExecutable), arguments, false, string.Empty, ProcessWindowStyle.Hidden);
                int errorCode = ph.LaunchAnExecutable(out stdOut, out stdErr, true, true, false, true);

                if (!errorCode.Equals(0))
                {
                    Logging.LogError(string.Format("Applying schema failed with ldifde.exe exit code: {0}.", errorCode));
                }

                // The log is written whatever the exit code, so a failed run leaves its error
                // output behind.
                WriteLdifdeLog(logFileName, stdErr);
                Logging.LogInfo(string.Format("Ldifde.exe exit code: {0}.", errorCode));
                return errorCode == 0;
            }
            finally
            {
                Logging.LogStop();
            }
        }

        /// <summary>
        /// Append is false, so any earlier log with the same name is overwritten.
        /// </summary>
        private static void WriteLdifdeLog(string fileName, string logContent)
        {
            using (var logFile = new StreamWriter(fileName, false))
            {
                logFile.Write(logContent);
            }
        }

        /// <summary>
        /// ADSI returns a single-valued attribute as a string and a multi-valued one as object[];
        /// both are turned into a list of strings. Callers check Contains first, since a missing
        /// attribute has no value to cast.
        /// </summary>
        private static List<string> GetValues(DirectoryEntry directoryEntry, string propertyName)
        {
            List<string> result = new List<string>();

            object value = directoryEntry.Properties[propertyName].Value;

            if (value is string text)
            {
                result.Add(text);
            }
            else
            {
                foreach (object obj in (object[])value)
                {
                    result.Add(obj.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Set by CollectTools and empty until then.
        /// </summary>
        private string Ldifde { get; set; } = string.Empty;
        /// <summary>
        /// Read from the installer registry value when the object is constructed, before
        /// ValidateInstallation runs.
        /// </summary>
        private string Adaminstall { get; set; } = RegistryEx.GetRegistryValueData<string>(Registry.LocalMachine, adamSubKey, "InstanceInstaller");
        /// <summary>
        /// Starts as an empty Instance and holds the found or newly created instance once
        /// ManageInstance has chosen one.
        /// </summary>
        public Instance Instance { get; private set; } = new Instance();
    }
}
