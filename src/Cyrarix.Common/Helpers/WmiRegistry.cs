namespace Cyrarix.Common.Helpers
{
    using System;
    using System.Management;
    using System.Text;
    using Microsoft.Win32;

    using Cyrarix.Common.Logging;

    /// <summary>
    /// Wraps the WMI registry access methods.
    /// </summary>
    public class WmiRegistry : IDisposable
    {
        /// <summary>
        /// Shared by all instances and by the static GetDefKeyFromRegistryHive, so each entry and
        /// exit is traced under this class name.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        #region Public Constants

        /// <summary>
        /// Numeric value of HKEY_CLASSES_ROOT
        /// </summary>
        public const uint HKEY_CLASSES_ROOT = 2147483648;

        /// <summary>
        /// Numeric value of HKEY_CURRENT_USER
        /// </summary>
        public const uint HKEY_CURRENT_USER = 2147483649;

        /// <summary>
        /// Numeric value of HKEY_LOCAL_MACHINE
        /// </summary>
        public const uint HKEY_LOCAL_MACHINE = 2147483650;

        /// <summary>
        /// Numeric value of HKEY_USERS
        /// </summary>
        public const uint HKEY_USERS = 2147483651;

        /// <summary>
        /// Numeric value of HKEY_CURRENT_CONFIG
        /// </summary>
        public const uint HKEY_CURRENT_CONFIG = 2147483653;

        /// <summary>
        /// Numeric value of HKEY_DYN_DATA
        /// </summary>
        public const uint HKEY_DYN_DATA = 2147483654;

        #endregion Public Constants

        /// <summary>
        /// Initializes a new instance of the WmiRegistry class.
        /// </summary>
        public WmiRegistry()
        {
            logger.Trace("WmiRegistry...");

            // The try/finally only pairs the entry and exit trace lines. The constructor opens no
            // connection, so Connect must run before any read or write.
            try
            {
                logger.InfoFormat("Created new instance of WmiRegistry.");
            }
            finally
            {
                logger.Trace("WmiRegistry...finished.");
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets the management class used to communicate with WMI.
        /// </summary>
        protected ManagementClass ManagementClass { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Releases all objects that are used by the WmiRegistry instance.
        /// </summary>
        public void Dispose()
        {
            logger.Trace("Dispose...");

            // Disconnect returns early when no class is held, so Dispose may be called more than
            // once, or without a prior Connect.
            try
            {
                // Disconnect from WMI registry provider and clean up.
                this.Disconnect();

                logger.InfoFormat("Disposed WmiRegistry.");
            }
            finally
            {
                logger.Trace("Dispose...finished.");
            }
        }

        /// <summary>
        /// Connects to the WMI provider.
        /// </summary>
        /// <param name="wmiCredentials">WMI credentials structure.</param>
        public void Connect(WmiCredentials wmiCredentials)
        {
            logger.Trace("Connect...");

            // A null credentials object is rejected before any scope is built, so no partial
            // connection state is left behind.
            try
            {
                // Check for null parameter.
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                // Create a scope.
                ManagementScope managementScope = WmiHelper.GetScope(wmiCredentials, "root\\default");

                // Create a management path.
                logger.InfoFormat(string.Format("Create ManagementPath '{0}'.", "StdRegProv"));
                // StdRegProv is the standard WMI registry provider class in the root\default
                // namespace chosen above. Every Get, Set, Create and Enum call in this class
                // invokes its methods by name.
                ManagementPath managementPath = new ManagementPath("StdRegProv");

                // Now get the management class.
                logger.InfoFormat("Create ManagementClass.");
                // Once this assignment succeeds, the class counts as connected. Every other method
                // checks this property for null before doing anything else.
                this.ManagementClass = new ManagementClass(managementScope, managementPath, null);

                logger.InfoFormat("Connected.");
            }
            finally
            {
                logger.Trace("Connect...finished.");
            }
        }

        /// <summary>
        /// Disconnects from the WMI provider.
        /// </summary>
        protected void Disconnect()
        {
            logger.Trace("Disconnect...");
            
            try
            {
                // Calling Disconnect with nothing to release only logs and returns, so it is
                // idempotent.
                if (this.ManagementClass == null)
                {
                    logger.InfoFormat("Already disconnected.");
                    return;
                }

                this.ManagementClass.Dispose();
                // Setting the property to null makes later calls fail with "Not connected" instead
                // of using a disposed object.
                this.ManagementClass = null;

                logger.InfoFormat("Disconnected.");
            }
            finally
            {
                logger.Trace("Disconnect...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="valueKind">Value kind</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public object GetValue(RegistryHive rootKey, string subKeyPath, string valueName, RegistryValueKind valueKind, object defaultValue)
        {
            // Reads one named value and falls back to defaultValue in three cases: the provider
            // reports code 1 or 2, or it reports success but returns no value. Any other nonzero
            // code throws. The caller's default is returned as the same object, not a copy.
            logger.Trace("GetValue...");

            // WMI return value.
            object retValue = defaultValue;

            // Method parameters and return value.
            ManagementBaseObject inParams = null, outParams = null;

            // inParams and outParams are declared outside the try so the finally block can dispose
            // whichever of them was created, even when a check in between throws.
            try
            {
                // Check for n connection.
                if (this.ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Check for null or empty parameters.
                if (string.IsNullOrEmpty(subKeyPath))
                {
                    logger.Error("The parameter 'subKeyPath' is null or emtpy.");
                    throw new ArgumentNullException("subKeyPath");
                }
                // An empty value name is rejected here, although SetValue accepts it. This read
                // path therefore cannot reach a key's unnamed default value.
                if (string.IsNullOrEmpty(valueName))
                {
                    logger.Error("The parameter 'valueName' is null or emtpy.");
                    throw new ArgumentNullException("valueName");
                }
                // A null default is rejected, so a null return from this method never means
                // "missing". A missing value always comes back as the caller's non-null default.
                if (defaultValue == null)
                {
                    logger.Error("The parameter 'defaultValue' is null.");
                    throw new ArgumentNullException("defaultValue");
                }

                // Get root key to work on.
                uint defKey = GetDefKeyFromRegistryHive(rootKey);

                // Get registry value method and value name.
                string strMethodName = null;
                string strValueName = null;
                // The StdRegProv method name and its output parameter name must stay paired.
                // String and multi-string results come back in sValue; DWORD and binary results
                // come back in uValue. Any other kind, such as QWord or ExpandString, throws.
                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        strMethodName = "GetStringValue";
                        strValueName = "sValue";
                        break;
                    case RegistryValueKind.DWord:
                        strMethodName = "GetDWORDValue";
                        strValueName = "uValue";
                        break;
                    case RegistryValueKind.MultiString:
                        strMethodName = "GetMultiStringValue";
                        strValueName = "sValue";
                        break;
                    case RegistryValueKind.Binary:
                        strMethodName = "GetBinaryValue";
                        strValueName = "uValue";
                        break;
                    default:
                        string errorMessage = string.Format("The RegistryValueKind '{0}' is not supported.", valueKind);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                }

                // Get parameters for registry method.
                logger.InfoFormat("Get method parameters for method '{0}'.", strMethodName);
                // The provider class supplies an empty parameter object whose property names must
                // match exactly what is set below.
                inParams = this.ManagementClass.GetMethodParameters(strMethodName);
                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Set in parameters for registry method.
                logger.InfoFormat("Set method parameter hDefKey to '{0}'.", defKey);
                inParams["hDefKey"] = defKey;

                logger.InfoFormat("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
                inParams["sSubKeyName"] = subKeyPath;

                logger.InfoFormat("Set method parameter sValueName to '{0}'.", valueName);
                inParams["sValueName"] = valueName;

                // Invoke registry method.
                logger.InfoFormat("Invoke method '{0}' with parameters.", strMethodName);
                // The trailing null passes no InvokeMethodOptions, so the provider's default
                // timeout and context apply.
                outParams = this.ManagementClass.InvokeMethod(strMethodName, inParams, null);
                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Get return value.
                object wmiReturnValue = outParams.GetPropertyValue("returnValue");
                if (wmiReturnValue == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // returnValue is a uint32. A direct unboxing cast to uint throws
                // InvalidCastException if the provider ever returns a different boxed type.
                uint uReturnValue = (uint)wmiReturnValue;
                // Code 0 means the call succeeded. The value can still be absent from the output,
                // which the null check below handles.
                if (uReturnValue == 0)
                {
                    logger.InfoFormat("Get out parameter '{0}'.", strValueName);
                    retValue = outParams.GetPropertyValue(strValueName);
                    if (retValue == null)
                    {
                        logger.InfoFormat("The named value '{0}' is null. The default value will be used.", valueName);
                        retValue = defaultValue;
                    }
                }
                else if (uReturnValue == 1 || uReturnValue == 2)
                {
                    logger.InfoFormat("The named value '{0}' does not exist. The default value will be used. WMI Return Code: {1}", valueName, uReturnValue);
                }
                else
                {
                    // Any other provider code throws rather than falling back, so access errors
                    // are never hidden behind the default.
                    string errorMessage = string.Format("The value for '{0}' could not be determined. WMI Return Code: {1}", valueName, uReturnValue);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                logger.InfoFormat("{0}: '{1}'", valueName, retValue);

                return retValue;
            }
            finally
            {
                // Dispose method parameters and return values.
                if (outParams != null)
                {
                    outParams.Dispose();
                }
                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("GetValue...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public string GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, string defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                // The `as string` inside GetStringValue means a non-string result becomes null
                // rather than throwing.
                return this.GetStringValue(rootKey, subKeyPath, valueName, defaultValue);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public string[] GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, string[] defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                // Returns the raw array. A missing value yields the caller's array instance
                // itself.
                return this.GetMultiStringValue(rootKey, subKeyPath, valueName, defaultValue);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public uint GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, uint defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                return this.GetDWordValue(rootKey, subKeyPath, valueName, defaultValue);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public int GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, int defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                // The int default goes through an unchecked cast to uint and back, so negative
                // numbers round-trip. For example, a default of -1 becomes 4294967295 for the
                // call, and a stored 4294967295 is returned as -1.
                return (int)this.GetDWordValue(rootKey, subKeyPath, valueName, (uint)defaultValue);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public bool GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, bool defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                // Any nonzero DWORD reads as true. A missing value reads as the given default.
                return this.GetBoolValue(rootKey, subKeyPath, valueName, defaultValue);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public DateTime GetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, DateTime defaultValue)
        {
            logger.Trace("GetValueEx...");

            try
            {
                // The value is read as a DWORD and then passed to Convert.ToDateTime.
                object valueObject = this.GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.DWord, defaultValue);

                if (valueObject == null || valueObject is DateTime)
                {
                    logger.InfoFormat("Use default value '{0}.", defaultValue);
                    return defaultValue;
                }

                // Convert.ToDateTime on a boxed uint throws InvalidCastException, because numeric
                // types do not convert to DateTime.
                return Convert.ToDateTime(valueObject);
            }
            finally
            {
                logger.Trace("GetValueEx...finished.");
            }
        }

        /// <summary>
        /// Gets a registry string value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public string GetStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string defaultValue)
        {
            logger.Trace("GetStringValue...");

            try
            {
                // With `as`, a value of another type returned under sValue gives null instead of
                // an exception.
                return this.GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.String, defaultValue) as string;
            }
            finally
            {
                logger.Trace("GetStringValue...finished.");
            }
        }

        /// <summary>
        /// Gets multiple registry strings values.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public string[] GetMultiStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string[] defaultValue)
        {
            logger.Trace("GetMultiStringValue...");

            try
            {
                // A null default is rejected inside GetValue, so callers must pass an array, which
                // may be empty.
                string[] existingValue = this.GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.MultiString, defaultValue) as string[];

                // existingValue can only be null here if the provider returned something other
                // than a string array.
                if (existingValue != null)
                {
                    logger.InfoFormat("{0} item(s) in '{1}'.", existingValue.Length, valueName);
                }

                return existingValue;
            }
            finally
            {
                logger.Trace("GetMultiStringValue...finished.");
            }
        }

        /// <summary>
        /// Gets multiple registry strings values.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public string GetMultiStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string defaultValue)
        {
            logger.Trace("GetMultiStringValue...");

            try
            {
                // An empty array is passed as the default so that "missing" and "stored but empty"
                // both show up as Length == 0 and map to the caller's string default.
                string[] existingValue = this.GetMultiStringValue(rootKey, subKeyPath, valueName, new string[0]);

                if (existingValue.Length == 0)
                {
                    return defaultValue;
                }

                // 2048 is only the builder's starting capacity. It grows past that for longer
                // content.
                StringBuilder sb = new StringBuilder(2048);
                foreach (string value in existingValue)
                {
                    // AppendLine adds Environment.NewLine after every entry, including the last.
                    // For example, { "a", "b" } becomes "a\r\nb\r\n" on Windows.
                    sb.AppendLine(value);
                }

                string retValue = sb.ToString();

                // Because of the trailing newlines, any non-empty array yields a non-empty string.
                // For example, { "" } becomes "\r\n", not the default.
                if (string.IsNullOrEmpty(retValue))
                {
                    return defaultValue;
                }

                return retValue;
            }
            finally
            {
                logger.Trace("GetMultiStringValue...finished.");
            }
        }

        /// <summary>
        /// Gets a registry integer value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public uint GetDWordValue(RegistryHive rootKey, string subKeyPath, string valueName, uint defaultValue)
        {
            logger.Trace("GetDWordValue...");

            try
            {
                // This is an unboxing cast. It succeeds only because the provider's uValue and the
                // boxed uint default are both exactly uint. A default boxed as int would throw
                // here.
                return (uint)this.GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.DWord, defaultValue);
            }
            finally
            {
                logger.Trace("GetDWordValue...finished.");
            }
        }

        /// <summary>
        /// Gets a registry boolean value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public bool GetBoolValue(RegistryHive rootKey, string subKeyPath, string valueName, bool defaultValue)
        {
            logger.Trace("GetBoolValue...");

            try
            {
                // The bool default becomes 1 for true and 0 for false, so the DWORD fallback
                // matches what SetValueEx(bool) intends to store.
                uint convertedDefaultValue = Convert.ToUInt32(defaultValue);
                // Convert.ToBoolean on a uint gives true for any nonzero value. For example, a
                // stored 2 reads as true.
                return Convert.ToBoolean(GetDWordValue(rootKey, subKeyPath, valueName, convertedDefaultValue));
            }
            finally
            {
                logger.Trace("GetBoolValue...finished.");
            }
        }

        /// <summary>
        /// Gets a registry integer value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public int GetIntValue(RegistryHive rootKey, string subKeyPath, string valueName, uint defaultValue)
        {
            logger.Trace("GetIntValue...");

            try
            {
                // An unchecked cast: stored values above 2147483647 come back negative. For
                // example, 4294967295 returns -1.
                return (int)this.GetDWordValue(rootKey, subKeyPath, valueName, defaultValue);
            }
            finally
            {
                logger.Trace("GetIntValue...finished.");
            }
        }

        /// <summary>
        /// Gets a registry binary value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key value</param>
        /// <param name="defaultValue">Default value to return if no registry value has been found.</param>
        /// <returns>Current registry value or default value.</returns>
        public byte[] GetBinaryValue(RegistryHive rootKey, string subKeyPath, string valueName, byte[] defaultValue)
        {
            logger.Trace("GetBinaryValue...");

            try
            {
                // A uValue that is not a byte array turns into null through `as`.
                return this.GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.Binary, defaultValue) as byte[];
            }
            finally
            {
                logger.Trace("GetBinaryValue...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        /// <param name="valueKind">Type of the registry key value</param>
        public void SetValue(RegistryHive rootKey, string subKeyPath, string valueName, object value, RegistryValueKind valueKind)
        {
            // Writes one value. If the provider reports code 2, the key is created and the same
            // input parameters are sent again. The loop ends only on success or on an exception.
            logger.Trace("SetValue...");

            // Method parameters and return value.
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Check for n connection.
                if (this.ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Check for null or empty parameters.
                if (string.IsNullOrEmpty(subKeyPath))
                {
                    logger.Error("The parameter 'subKeyPath' is null or emtpy.");
                    throw new ArgumentNullException("subKeyPath");
                }
                // Only null is rejected. An empty name is passed on to the provider, which in the
                // Windows registry addresses the key's unnamed default value.
                if (valueName == null)
                {
                    logger.Error("The parameter 'valueName' is null.");
                    throw new ArgumentNullException("valueName");
                }

                // Get root key to work on.
                uint defKey = GetDefKeyFromRegistryHive(rootKey);

                // Get registry value methods and keys.
                string strMethodName = null;
                string strValueName = null;
                // The Set method name and input parameter name must stay paired with the Get table
                // above: sValue for string and multi-string, uValue for DWORD and binary.
                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        strMethodName = "SetStringValue";
                        strValueName = "sValue";
                        break;
                    case RegistryValueKind.DWord:
                        strMethodName = "SetDWORDValue";
                        strValueName = "uValue";
                        break;
                    case RegistryValueKind.MultiString:
                        strMethodName = "SetMultiStringValue";
                        strValueName = "sValue";
                        break;
                    case RegistryValueKind.Binary:
                        strMethodName = "SetBinaryValue";
                        strValueName = "uValue";
                        break;
                    default:
                        string errorMessage = string.Format("The RegistryValueKind '{0}' is not supported.", valueKind);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                }

                // Get parameters for registry method.
                logger.InfoFormat("Get method parameters for method '{0}'.", strMethodName);
                inParams = this.ManagementClass.GetMethodParameters(strMethodName);
                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Set in parameters for registry method.
                logger.InfoFormat("Set method parameter hDefKey to '{0}'.", defKey);
                inParams["hDefKey"] = defKey;

                logger.InfoFormat("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
                inParams["sSubKeyName"] = subKeyPath;

                logger.InfoFormat("Set method parameter sValueName to '{0}'.", valueName);
                inParams["sValueName"] = valueName;

                logger.InfoFormat("Set method parameter {0} to '{1}'.", strValueName, value);
                // The value is passed as given, so its runtime type must suit the provider
                // parameter. The int and bool overloads box an int and a bool here, not a uint.
                inParams[strValueName] = value;

                // Invoke registry method.
                while (true)
                {
                    logger.InfoFormat("Invoke method '{0}' with parameters.", strMethodName);
                    // Each pass assigns a new outParams, and the finally block disposes only the
                    // last one.
                    outParams = this.ManagementClass.InvokeMethod(strMethodName, inParams, null);
                    if (outParams == null)
                    {
                        string errorMessage = string.Format("The output parameters for method '{0}' are null.", strMethodName);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    // Get return value.
                    object wmiReturnValue = outParams.GetPropertyValue("returnValue");
                    if (wmiReturnValue == null)
                    {
                        string errorMessage = string.Format("The return value object of method '{0}' is null.", strMethodName);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    uint uReturnValue = (uint)wmiReturnValue;
                    if (uReturnValue == 0)
                    {
                        logger.InfoFormat("Value '{0}' was set to '{1}'.", valueName, value);
                        break;
                    }
                    else if (uReturnValue == 2)
                    {
                        logger.InfoFormat("The key '{0}' does not exist. It must be created first.", subKeyPath);
                        this.CreateKey(rootKey, subKeyPath);
                    }
                    else
                    {
                        // Any other nonzero code throws with the raw provider code in the message,
                        // including code 1, which GetValue treats as "not found".
                        string errorMessage = string.Format("The value '{0}' for '{1}' could not be set. WMI Error Constant: {2}", value, valueName, uReturnValue);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }
                }
            }
            finally
            {
                // Dispose method parameters and return values.
                if (outParams != null)
                {
                    outParams.Dispose();
                }
                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("SetValue...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        public void SetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, string value)
        {
            // Stored as REG_SZ through SetStringValue.
            logger.Trace("SetValueEx...");

            try
            {
                this.SetValue(rootKey, subKeyPath, valueName, value, RegistryValueKind.String);
            }
            finally
            {
                logger.Trace("SetValueEx...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        public void SetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, string[] value)
        {
            logger.Trace("SetValueEx...");

            try
            {
                // Stored through SetMultiStringValue. A null array is passed through unchecked.
                this.SetValue(rootKey, subKeyPath, valueName, value, RegistryValueKind.MultiString);
            }
            finally
            {
                logger.Trace("SetValueEx...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        public void SetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, uint value)
        {
            logger.Trace("SetValueEx...");

            try
            {
                this.SetValue(rootKey, subKeyPath, valueName, value, RegistryValueKind.DWord);
            }
            finally
            {
                logger.Trace("SetValueEx...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        public void SetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, int value)
        {
            logger.Trace("SetValueEx...");

            try
            {
                // Stored with SetDWORDValue, with the int passed as-is.
                this.SetValue(rootKey, subKeyPath, valueName, value, RegistryValueKind.DWord);
            }
            finally
            {
                logger.Trace("SetValueEx...finished.");
            }
        }

        /// <summary>
        /// Sets a registry value.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        /// <param name="valueName">Name of the registry key</param>
        /// <param name="value">Registry key value</param>
        public void SetValueEx(RegistryHive rootKey, string subKeyPath, string valueName, bool value)
        {
            logger.Trace("SetValueEx...");

            try
            {
                // Stored with SetDWORDValue, with the bool passed as-is.
                this.SetValue(rootKey, subKeyPath, valueName, value, RegistryValueKind.DWord);
            }
            finally
            {
                logger.Trace("SetValueEx...finished.");
            }
        }

        /// <summary>
        /// Creates a registry key.
        /// </summary>
        /// <param name="rootKey">Base Key</param>
        /// <param name="subKeyPath">Subkey path</param>
        public void CreateKey(RegistryHive rootKey, string subKeyPath)
        {
            // Also called from SetValue when the target key is missing. Any nonzero provider code
            // throws, so SetValue never loops on a failed creation.
            logger.Trace("CreateKey...");

            // Method parameters and return value.
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Check for n connection.
                if (this.ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Check for null or empty parameters.
                if (string.IsNullOrEmpty(subKeyPath))
                {
                    logger.Error("The parameter 'subKeyPath' is null or emtpy.");
                    throw new ArgumentNullException("subKeyPath");
                }

                // Get root key to work on.
                uint defKey = GetDefKeyFromRegistryHive(rootKey);

                // Get registry value methods and keys.
                string strMethodName = "CreateKey";

                // Get parameters for registry method.
                logger.InfoFormat("Get method parameters for method '{0}'.", strMethodName);
                inParams = this.ManagementClass.GetMethodParameters(strMethodName);
                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Set in parameters for registry method.
                logger.InfoFormat("Set method parameter hDefKey to '{0}'.", defKey);
                inParams["hDefKey"] = defKey;

                logger.InfoFormat("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
                inParams["sSubKeyName"] = subKeyPath;

                // Invoke registry method.
                logger.InfoFormat("Invoke method '{0}' with parameters.", strMethodName);
                // The trailing null uses the default invoke options, as in the other methods.
                outParams = this.ManagementClass.InvokeMethod(strMethodName, inParams, null);
                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Get return value.
                object wmiReturnValue = outParams.GetPropertyValue("returnValue");
                if (wmiReturnValue == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.", strMethodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                uint uReturnValue = (uint)wmiReturnValue;
                // Only 0 counts as success here. There is no "not found" fallback as in GetValue,
                // because creation is the last step.
                if (uReturnValue != 0)
                {
                    string errorMessage = string.Format("The key '{0}' could not be created. WMI Error Constant: {1}", subKeyPath, uReturnValue);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }
                else
                {
                    logger.InfoFormat("Created key '{0}'.", subKeyPath);
                }
            }
            finally
            {
                // Dispose method parameters and return values.
                if (outParams != null)
                {
                    outParams.Dispose();
                }
                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("CreateKey...finished.");
            }
        }

        /// <summary>
        /// Gets the register root key numeric value.
        /// </summary>
        /// <param name="registryHive">Registry Root Key String</param>
        /// <returns>Uint32 Numeric Value of Registry Root Key String</returns>
        public static uint GetDefKeyFromRegistryHive(RegistryHive registryHive)
        {
            // Maps the framework's RegistryHive to the handle numbers StdRegProv expects in
            // hDefKey.
            logger.Trace("GetDefKeyFromRegistryHive...");

            try
            {
                logger.InfoFormat("RegistryHive: '{0}'", registryHive);

                uint defKey;
                // Each handle is 0x80000000 plus an offset. For example, ClassesRoot is 2147483648
                // = 0x80000000 and LocalMachine is 0x80000002. Hives not listed, such as
                // PerformanceData, throw.
                switch (registryHive)
                {
                    case RegistryHive.ClassesRoot:
                        defKey = HKEY_CLASSES_ROOT;
                        break;
                    case RegistryHive.CurrentUser:
                        defKey = HKEY_CURRENT_USER;
                        break;
                    case RegistryHive.LocalMachine:
                        defKey = HKEY_LOCAL_MACHINE;
                        break;
                    case RegistryHive.Users:
                        defKey = HKEY_USERS;
                        break;
                    case RegistryHive.CurrentConfig:
                        defKey = HKEY_CURRENT_CONFIG;
                        break;
                    case RegistryHive.DynData:
                        defKey = HKEY_DYN_DATA;
                        break;
                    default:
                        string errorMessage = string.Format("The RegistryHive '{0}' is not supported.", registryHive);
                        logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                }

                // Because the method is static and logs through the shared static logger, it can
                // be used without a connection.
                return defKey;
            }
            finally
            {
                logger.Trace("GetDefKeyFromRegistryHive...finished.");
            }
        }

        /// <summary>
        /// Enumerates all subkeys of the specified registry hive and subkeys.
        /// </summary>
        /// <param name="rootKey">Registry hive.</param>
        /// <param name="subKeyPath">Subkey path.</param>
        /// <returns>Subkey names.</returns>
        public string[] EnumKey(RegistryHive rootKey, string subKeyPath)
        {
            // Unlike GetValue, any nonzero provider code throws here, including "not found". A
            // missing key is an error, not an empty result.
            logger.Trace("EnumKey...");

            // Method parameters and return value.
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Check for n connection.
                if (this.ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Check for null or empty parameters.
                if (string.IsNullOrEmpty(subKeyPath))
                {
                    logger.Error("The parameter 'subKeyPath' is null or emtpy.");
                    throw new ArgumentNullException("subKeyPath");
                }

                // Get root key to work on.
                uint defKey = GetDefKeyFromRegistryHive(rootKey);

                // Get registry value methods and keys.
                string methodName = "EnumKey";
                // sNames is the StdRegProv output parameter that holds the subkey names.
                string valueName = "sNames";

                // Get parameters for registry method.
                logger.InfoFormat("Get method parameters for method '{0}'.", methodName);
                inParams = this.ManagementClass.GetMethodParameters(methodName);
                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", methodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Set in parameters for registry method.
                logger.InfoFormat("Set method parameter hDefKey to '{0}'.", defKey);
                inParams["hDefKey"] = defKey;

                logger.InfoFormat("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
                inParams["sSubKeyName"] = subKeyPath;

                // Invoke registry method.
                logger.InfoFormat("Invoke method '{0}' with parameters.", methodName);
                outParams = this.ManagementClass.InvokeMethod(methodName, inParams, null);
                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", methodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Get return value.
                object wmiReturnValue = outParams.GetPropertyValue("returnValue");
                if (wmiReturnValue == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.", methodName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                uint uReturnValue = (uint)wmiReturnValue;
                if (uReturnValue != 0)
                {
                    string errorMessage = string.Format("The value for '{0}' could not be determined. WMI Return Code: {1}", valueName, uReturnValue);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                logger.InfoFormat("Get out parameter '{0}'.", valueName);
                object retValue = outParams.GetPropertyValue(valueName);
                // A key with no subkeys comes back as null under sNames, which yields an empty
                // array here.
                if (retValue == null)
                {
                    logger.InfoFormat("The value for '{0}' is null. The key has no subkeys.", valueName);
                    return new string[0];
                }

                // The `as` conversion turns an unexpected type into a distinct error instead of an
                // InvalidCastException.
                string[] existingValue = retValue as string[];
                if (existingValue == null)
                {
                    string errorMessage = string.Format("The value for '{0}' is not an string array.", valueName);
                    logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                logger.InfoFormat("Subkey names count: '{0}'", existingValue.Length);

                return existingValue;
            }
            finally
            {
                // Dispose method parameters and return values.
                if (outParams != null)
                {
                    outParams.Dispose();
                }
                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("EnumKey...finished.");
            }
        }

        #endregion Public Methods
    }
}
