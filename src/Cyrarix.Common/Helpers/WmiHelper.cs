using Cyrarix.Common.Logging;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Cyrarix.Common.Helpers
{
    /// <summary>
    /// Provides supporting methods for WMI.
    /// </summary>
    public static class WmiHelper
    {
        #region Private Fields

        private static readonly ILog logger;
        private static readonly List<string> securityProperties;

        #endregion

        #region Static Constructor

        static WmiHelper()
        {
            // Create logger for the class.
            logger = LogProvider.GetCurrentClassLogger();

            // Create list of security properties.
            securityProperties = new List<string>();
            // Values of these properties are never written to the log by SetProperty or
            // GetPropertyValue. The match is exact and case-sensitive through List.Contains, so
            // "userpassword" would still be logged.
            securityProperties.Add("UserPassword");
            securityProperties.Add("ExchPassword");
            securityProperties.Add("BrowseUserPw");
        }

        #endregion

        #region Static Methods - Helper Methods

        /// <summary>
        /// Validates the ManageObjectCollection.
        /// </summary>
        /// <param name="moColl">The ManagementObjectCollection to validate.</param>
        /// <returns>Returns true if the ManagementObjectCollection is valid; otherwise false.</returns>
        public static bool ValidateManagementCollection(ManagementObjectCollection moColl)
        {
            logger.Trace("ValidateManagementCollection...");

            try
            {
                // Reading Count on a ManagementObjectCollection enumerates the whole result set,
                // so query errors surface here, inside the try, rather than at the caller's first
                // loop.
                bool isValid = moColl.Count >= 0;

                // Log result.
                if (isValid)
                {
                    logger.Info("Valid.");
                }
                else
                {
                    logger.Info("Not valid.");
                }

                return isValid;
            }
            finally
            {
                logger.Trace("ValidateManagementCollection...finished.");
            }
        }

        /// <summary>
        /// Validates the SearchResultCollection.
        /// </summary>
        /// <param name="resultCollection">The SearchResultCollection to validate.</param>
        /// <returns>Returns true if the SearchResultCollection is valid; otherwise false.</returns>
        public static bool ValidateSearchResultCollection(SearchResultCollection resultCollection)
        {
            logger.Trace("ValidateSearchResultCollection...");

            try
            {
                bool isValid = resultCollection.Count >= 0;

                // Log result.
                if (isValid)
                {
                    logger.Info("Valid.");
                }
                else
                {
                    logger.Info("Not valid.");
                }

                return isValid;
            }
            finally
            {
                logger.Trace("ValidateSearchResultCollection...finished.");
            }
        }

        #endregion

        #region Public Methods - Scope (Overloads)

        /// <summary>
        /// Creates ManagementScope for the specified server name with user name and password.
        /// </summary>
        /// <param name="wmiCredentials">The WMI credentials.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <returns>Returns the ManagementScope for the specified server name with user name and password.</returns>
        /// <exception cref="System.ArgumentNullException">The parameter 'wmiCredentials' or 'scope' is null or empty.</exception>
        public static ManagementScope GetScope(WmiCredentials wmiCredentials, string scope)
        {
            logger.Trace("GetScope...");

            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                if (string.IsNullOrEmpty(scope))
                {
                    logger.Error("The parameter 'scope' is null or empty.");
                    throw new ArgumentNullException("scope");
                }

                // Log server name.
                if (string.IsNullOrEmpty(wmiCredentials.ServerName))
                {
                    logger.Info("Server name is null or empty.");
                }
                else
                {
                    logger.Info(string.Format("Server name: {0}", wmiCredentials.ServerName));
                }

                // Log user name.
                if (string.IsNullOrEmpty(wmiCredentials.UserName))
                {
                    logger.Info("User name is null or empty.");
                }
                else
                {
                    logger.Info(string.Format("User name: {0}", wmiCredentials.UserName));
                }
                logger.Info(string.Format("Scope: {0}", scope));

                // Create scope.
                if (wmiCredentials.Localhost || string.IsNullOrEmpty(wmiCredentials.ServerName))
                {
                    ManagementScope managementScope = new ManagementScope(scope);

                    logger.Info(string.Format("Created ManagementScope for '{0}'.", scope));
                    return managementScope;
                }
                else
                {
                    // Create path.
                    ManagementPath managementPath = new ManagementPath();
                    managementPath.Server = wmiCredentials.ServerName;
                    managementPath.NamespacePath = scope;

                    // Return without user name and password.
                    if (string.IsNullOrEmpty(wmiCredentials.UserName))
                    {
                        ManagementScope managementScope = new ManagementScope(managementPath);

                        logger.Info(string.Format("Created ManagementScope for '{0}' on '{1}'.", scope, wmiCredentials.ServerName));
                        return managementScope;
                    }

                    // Create connection options.
                    ConnectionOptions connectionOptions = new ConnectionOptions();
                    connectionOptions.Username = wmiCredentials.UserName;
                    connectionOptions.Password = wmiCredentials.Password;
                    // Impersonate lets the provider act with the identity of the given account.
                    connectionOptions.Impersonation = ImpersonationLevel.Impersonate;

                    // Create and return management scope.
                    ManagementScope scopeWithCredentials = new ManagementScope(managementPath, connectionOptions);

                    // Only the user name is logged. The password is never written to the log.
                    logger.Info(string.Format("Created ManagementScope for '{0}' on '{1}' as '{2}'.", scope, wmiCredentials.ServerName, wmiCredentials.UserName));
                    return scopeWithCredentials;
                }
            }
            finally
            {
                logger.Trace("GetScope...finished.");
            }
        }

        /// <summary>
        /// Creates ManagementScope for the specified server name with user name and password.
        /// </summary>
        /// <param name="serverName">The server name.</param>
        /// <param name="userName">The user name for which the ManagementScope should be created.</param>
        /// <param name="password">The password for the user.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <returns>Returns the ManagementScope for the specified server name with user name and password.</returns>
        public static ManagementScope GetScope(string serverName, string userName, string password, string scope)
        {
            return GetScope(new WmiCredentials(serverName, userName, password), scope);
        }

        #endregion

        #region Public Methods - ManagementObjectCollection (Overloads)

        /// <summary>
        /// Creates ManagementObjectCollection for the specified ManagementScope and WMI query.
        /// </summary>
        /// <param name="managementScope">The ManagementScope.</param>
        /// <param name="query">The WMI query for which the ManagementObjectCollection should be created.</param>
        /// <returns>Returns the ManagementObjectCollection for the specified ManagementScope wit user name and password.</returns>
        /// <exception cref="System.ArgumentNullException">The parameter 'managementScope' or 'query' is null or empty.</exception>
        public static ManagementObjectCollection GetManagementObjectCollection(ManagementScope managementScope, string query)
        {
            logger.Trace("GetManagementObjectCollection...");

            ManagementObjectSearcher managementObjectSearcher = null;

            try
            {
                if (managementScope == null)
                {
                    logger.Error("The parameter 'managementScope' is null.");
                    throw new ArgumentNullException("managementScope");
                }

                if (string.IsNullOrEmpty(query))
                {
                    logger.Error("The parameter 'query' is null or empty.");
                    throw new ArgumentNullException("query");
                }

                logger.Info(string.Format("Query: '{0}'", query));

                // Create ManagementObjectSearcher.
                managementObjectSearcher = new ManagementObjectSearcher(managementScope, new ObjectQuery(query));

                // Execute the search.
                logger.Info("Execute.");
                // The searcher is disposed in the finally block, but the returned collection is
                // not. The caller owns it and must dispose it, as ProviderExists does.
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();

                // Check ManagementObjectCollection.
                if (!ValidateManagementCollection(managementObjectCollection))
                {
                    string text = string.Format("The ManagementObjectCollection for '{0}' is invalid.", query);
                    logger.Error(text);
                    throw new Exception(text);
                }

                logger.Info(string.Format("Created ManagementObjectCollection for '{0}'.", query));
                return managementObjectCollection;
            }
            finally
            {
                // Release ManagementObjectSearcher.
                if (managementObjectSearcher != null)
                {
                    try
                    {
                        managementObjectSearcher.Dispose();
                    }
                    catch (Exception errException)
                    {
                        // A failure while disposing is only logged, so it cannot hide the
                        // collection being returned or an exception already in flight.
                        logger.ErrorException(string.Empty, errException);
                    }
                }

                logger.Trace("GetManagementObjectCollection...finished.");
            }
        }

        /// <summary>
        /// Creates ManagementObjectCollection for the specified ManagementScope and WMI query.
        /// </summary>
        /// <param name="remoteServer">The remote server to connect.</param>
        /// <param name="userName">The user name for which the ManagementScope should be created.</param>
        /// <param name="passWord">The password for the user.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <param name="query">The WMI query for which the ManagementObjectCollection should be created.</param>
        /// <returns>Returns the ManagementObjectCollection for the specified ManagementScope wit user name and password.</returns>
        /// <exception cref="System.ArgumentNullException">The parameter 'managementScope' or 'query' is null or empty.</exception>
        public static ManagementObjectCollection GetManagementObjectCollection(string remoteServer, string userName, string passWord, string scope, string query)
        {
            return GetManagementObjectCollection(GetScope(remoteServer, userName, passWord, scope), query);
        }

        /// <summary>
        /// Creates ManagementObjectCollection for the specified ManagementScope and WMI query.
        /// </summary>
        /// <param name="wmiCredentials">The WMI credentials.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <param name="query">The WMI query for which the ManagementObjectCollection should be created.</param>
        /// <returns>Returns the ManagementObjectCollection for the specified ManagementScope wit user name and password.</returns>
        public static ManagementObjectCollection GetManagementObjectCollection(WmiCredentials wmiCredentials, string scope, string query)
        {
            return GetManagementObjectCollection(GetScope(wmiCredentials, scope), query);
        }


        #endregion

        #region Public Methods - GetProperty

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static int GetProperty(ManagementObject managementObject, string propertyName, int propertyDefaultValue)
        {
            logger.Trace("GetProperty(int)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.InfoFormat("Use default value '{0}'.", propertyDefaultValue);
                return propertyDefaultValue;
            }

            // Convert.ToInt32 throws OverflowException when the value is an unsigned value above
            // Int32.MaxValue.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static uint GetProperty(ManagementObject managementObject, string propertyName, UInt32 propertyDefaultValue)
        {
            logger.Trace("GetProperty(UInt32)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.InfoFormat("Use default value '{0}'.", propertyDefaultValue);
                return propertyDefaultValue;
            }

            // A negative value throws OverflowException instead of wrapping.
            return Convert.ToUInt32(value);
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static UInt64 GetProperty(ManagementObject managementObject, string propertyName, UInt64 propertyDefaultValue)
        {
            logger.Trace("GetProperty(UInt64)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.InfoFormat("Use default value '{0}'.", propertyDefaultValue);
                return propertyDefaultValue;
            }

            return Convert.ToUInt64(value);
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static string GetProperty(ManagementObject managementObject, string propertyName, string propertyDefaultValue)
        {
            logger.Trace("GetProperty(string)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null) 
            {
                if(propertyDefaultValue == null)
                {
                    logger.Info("Use null as value.");
                }
                else
                {
                    logger.InfoFormat("Use default value '{0}'.", propertyDefaultValue);
                }

                return propertyDefaultValue;
            }

            // ToString is applied to any non-string value too, so a number comes back as its text.
            return value.ToString();
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static string[] GetProperty(ManagementObject managementObject, string propertyName, string[] propertyDefaultValue)
        {
            logger.Trace("GetProperty(string[])...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                if (propertyDefaultValue == null)
                {
                    logger.Info("Use null as value.");
                }
                else
                {
                    logger.InfoFormat("Use default value '{0}'.", string.Join(", ", propertyDefaultValue));
                }

                return propertyDefaultValue;
            }

            // The cast throws InvalidCastException if the property is not a string array. The
            // default is used only when the value is null.
            return (string[])value;
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, null is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, null is returned.
        /// </returns>
        public static ManagementBaseObject[] GetProperty(ManagementObject managementObject, string propertyName)
        {
            logger.Trace("GetProperty(ManagementBaseObject[])...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.Info("Use null as value.");
                return null;
            }

            // The cast throws InvalidCastException unless the value is an embedded-object array.
            return (ManagementBaseObject[])value;
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static bool GetProperty(ManagementObject managementObject, string propertyName, bool propertyDefaultValue)
        {
            logger.Trace("GetProperty(bool)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.InfoFormat("Use default value '{0}.", propertyDefaultValue);
                return propertyDefaultValue;
            }

            // Non-null values are converted by Convert rules. A string must read "True" or
            // "False", and numbers map nonzero to true.
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Gets a property of an ManagementObject, for the defined property name.
        /// If the property value is null, the defined default value is returned.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="propertyDefaultValue">The default value.</param>
        /// <returns>
        /// Returns the value of the property 'propertyName' from the 'managementObject'.
        /// If the value is null, the default value is returned.
        /// </returns>
        public static DateTime GetProperty(ManagementObject managementObject, string propertyName, DateTime propertyDefaultValue)
        {
            logger.Trace("GetProperty(DateTime)...");

            object value = GetPropertyValue(managementObject, propertyName);

            if (value == null)
            {
                logger.InfoFormat("Use default value '{0}.", propertyDefaultValue);
                return propertyDefaultValue;
            }

            // Convert.ToDateTime parses strings with the current culture.
            return Convert.ToDateTime(value);
        }

        #endregion

        #region Public Methods - SetProperty

        /// <summary>
        /// Sets a property value for the specified ManagementObject and property name.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="propertyValue">The value for the property.</param>
        /// <exception cref="System.ArgumentNullException">The parameter 'managementObject' or 'propertyName' is null.</exception>
        public static void SetProperty(ManagementObject managementObject, string propertyName, object propertyValue)
        {
            logger.Trace("SetProperty...");

            if (managementObject == null)
            {
                throw new ArgumentNullException("managementObject");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            logger.InfoFormat("Property name: '{0}'", propertyName);

            // Prevent security exceptions on the log.
            if (!securityProperties.Contains(propertyName))
            {
                if (propertyValue == null)
                {
                    logger.Info("The parameter 'propertyValue' is null.");
                }
                else if (propertyValue is string[])
                {
                    string[] list = (string[])propertyValue;
                    logger.InfoFormat("Property value: '{0}'", string.Join(", ", list));
                }
                else
                {
                    logger.InfoFormat("Property value: '{0}'", propertyValue);
                }
            }

            // Set property value.
            logger.Info("Set property value.");
            // This changes the in-memory object only. The caller must call Put to write the change
            // back to WMI.
            managementObject.SetPropertyValue(propertyName, propertyValue);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the value of a ManagementObject for the defined property.
        /// </summary>
        /// <param name="managementObject">The ManagementObject.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Returns the value of the ManagementObject for the defined property.</returns>
        private static object GetPropertyValue(ManagementBaseObject managementObject, string propertyName)
        {
            logger.Trace("GetPropertyValue...");

            if (managementObject == null)
            {
                logger.Error("The parameter 'managementObject' is null.");
                throw new ArgumentNullException("managementObject");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                logger.Error("The parameter 'propertyName' is null or empty.");
                throw new ArgumentNullException("propertyName");
            }


            // The property name is logged before the read, so a failed lookup can be traced to the
            // name in the log.
            logger.InfoFormat("Get value of property '{0}'.", propertyName);

            // Get value.
            object value = managementObject.GetPropertyValue(propertyName);


            // Log value.
            if (value == null)
            {
                logger.Info("Property value is null.");
            }
            else if (securityProperties.Contains(propertyName))
            {
                logger.Info("Property value is not logged.");
            }
            else if (value is string[])
            {
                string[] list = (string[])value;
                logger.InfoFormat("Property value: '{0}'", string.Join(", ", list));
            }
            else
            {
                logger.InfoFormat("Property value: '{0}'", value);
            }

            return value;
        }

        #endregion

        #region Special Cases

        /// <summary>
        /// Determines if a WMI provider exists.
        /// </summary>
        /// <param name="wmiCredentials">The WMI credentials.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <param name="providerName">The name of provider.</param>
        /// <returns>
        /// Returns true if the WMI provider exists; otherwise false.
        /// </returns>
        public static bool ProviderExists(WmiCredentials wmiCredentials, string scope, string providerName)
        {
            logger.Trace("ProviderExists...");

            ManagementObjectCollection managementObjectCollection = null;

            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                if (string.IsNullOrEmpty(scope))
                {
                    logger.Error("The parameter 'scope' is null or empty.");
                    throw new ArgumentNullException("scope");
                }

                if (string.IsNullOrEmpty(providerName))
                {
                    logger.Error("The parameter 'providerName' is null or empty.");
                    throw new ArgumentNullException("providerName");
                }

                // Create query and scope.
                string queryProvider = String.Format("SELECT * FROM __Win32Provider WHERE NAME = '{0}'", EscapeValueForWqlWhere(providerName));

                // Get collection.
                managementObjectCollection = GetManagementObjectCollection(wmiCredentials, scope, queryProvider);

                // Any match counts as present. More than one provider with the same name still
                // returns true.
                if (managementObjectCollection.Count == 0)
                {
                    logger.InfoFormat("No WMI provider '{0}' found.", providerName);
                    return false;
                }
                else
                {
                    logger.InfoFormat("WMI provider '{0}' found.", providerName);
                    return true;
                }
            }
            finally
            {
                // Release ManagementObjectCollection.
                if (managementObjectCollection != null)
                {
                    managementObjectCollection.Dispose();
                }

                logger.Trace("ProviderExists...finished.");
            }
        }

        /// <summary>
        /// Adds an account to the Security of Namespace.
        /// Used for the WMI provider hostname.
        /// </summary>
        /// <param name="wmiCredentials">The WMI credentials.</param>
        /// <param name="scope">The scope in which WMI should be queried. Example: "Root\CIMv2".</param>
        /// <param name="accountName">The account name which should be added to the security of namespace.</param>
        /// <param name="aceFlags">The AceFlags</param>
        /// <param name="accessRights">The WmiNamespaceAccessRights.</param>
        public static void AddAccountToSecurityOfNamespace(WmiCredentials wmiCredentials, string scope, string accountName, AceFlags aceFlags, WmiNamespaceAccessRights accessRights)
        {
            logger.Trace("AddAccountToSecurityOfNamespace...");

            ManagementClass wmiMc = null;
            ManagementBaseObject wmiInBaseObj = null;
            ManagementBaseObject wmiOutBaseObj = null;

            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                if (string.IsNullOrEmpty(scope))
                {
                    logger.Error("The parameter 'scope' is null or empty.");
                    throw new ArgumentNullException("scope");
                }

                if (string.IsNullOrEmpty(accountName))
                {
                    logger.Error("The parameter 'accountName' is null or empty.");
                    throw new ArgumentNullException("accountName");
                }


                // Get Namespace SecurityDescriptor and update it to new value.
                ManagementScope managementScopeSecNamespace = GetScope(wmiCredentials, scope);
                
                // Create namespace path.
                logger.InfoFormat("Create ManagementPath '{0}'.", "__SystemSecurity");
                // The relative path resolves against the namespace of the scope, so the descriptor
                // read and written is the one for that namespace.
                ManagementPath managementPathSecNamespace = new ManagementPath("__SystemSecurity");

                // Create ManagementClass.
                logger.InfoFormat("Create ManagementClass.");
                // Both GetSD and SetSD are invoked on this one class object, and it is disposed in
                // the finally block.
                wmiMc = new ManagementClass(managementScopeSecNamespace, managementPathSecNamespace, null);

                // Get SecurityDescriptor.
                string wmiSdMethod = "GetSD";
                logger.InfoFormat("Invoke method '{0}' with parameters.", wmiSdMethod);
                // GetSD takes no input parameters. It returns the descriptor as a self-relative
                // byte array in the "SD" property.
                wmiOutBaseObj = wmiMc.InvokeMethod(wmiSdMethod, null, null);

                // Check out ManagementBaseObject.
                if(wmiOutBaseObj == null)
                {
                    string text = string.Format("The output parameters for method '{0}' are null.", wmiSdMethod);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Check ReturnValue.
                object returnValue = wmiOutBaseObj.GetPropertyValue("returnValue");
                if(returnValue == null)
                {
                    string text = string.Format("The return value object of method '{0}' is null.", wmiSdMethod);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Unboxing needs a boxed uint exactly. Any other numeric type throws
                // InvalidCastException, not the exceptions thrown below.
                uint retVal = (uint)returnValue;
                if (retVal != 0)
                {
                    string text = string.Format("The SecurityDescriptor for '{0}' could not be determined. WMI Return Code: {1}", scope, retVal);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Get out parameter "SD".
                logger.InfoFormat("Get out parameter '{0}'.", "SD");
                object sdObject = wmiOutBaseObj.GetPropertyValue("SD");

                if (sdObject == null)
                {
                    string text = string.Format("The SecurityDescriptor value for '{0}' is null.", scope);
                    logger.Error(text);
                    throw new Exception(text);
                }

                byte[] wmiSecDescriptor = sdObject as byte[];
                if (wmiSecDescriptor == null)
                {
                    string text = string.Format("The SecurityDescriptor value for '{0}' is not a byte array.", scope);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Create RawSecurityDescriptor for byte array.
                logger.InfoFormat("Create RawSecurityDescriptor for out parameter '{0}'. BytesCount: {1}", "SD", wmiSecDescriptor.Length);
                // Offset 0 because the whole array is one descriptor. A malformed array throws
                // here before anything is changed.
                RawSecurityDescriptor sd = new RawSecurityDescriptor(wmiSecDescriptor, 0);


                // Get NTAccount
                SecurityIdentifier securityIdentifierAccount = GetAccountSid(accountName);


                // Search for an existing ACE for the Account.
                logger.InfoFormat("Search for existing CommonAce for account '{0}' in the RawSecurityDescriptor.DiscretionaryAcl.", accountName);
                AceEnumerator aceEnumerator = sd.DiscretionaryAcl.GetEnumerator();
                while (aceEnumerator.MoveNext())
                {
                    GenericAce genericAce = aceEnumerator.Current;

                    // Get CommonAce.
                    CommonAce commonAce = genericAce as CommonAce;

                    // Check GenericAce.
                    if (commonAce == null)
                    {
                        logger.InfoFormat("The GenericAce item '{0}' of the RawSecurityDescriptor.DiscretionaryAcl is not an commonAce.", genericAce);
                        continue;
                    }

                    // Check if the account is already added to the security of the namespace.
                    if (commonAce.SecurityIdentifier.Value.Equals(securityIdentifierAccount.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.InfoFormat("The account '{0}' is already added to the security of the namespace '{1}'.", accountName, scope);
                        logger.InfoFormat("AccessMask: '{0}'", commonAce.AccessMask.ToString());
                        logger.InfoFormat("AceFlags: '{0}'", commonAce.AceFlags.ToString());
                        logger.InfoFormat("AceQualifier: '{0}'", commonAce.AceQualifier.ToString());
                        logger.InfoFormat("IsCallback: '{0}'", commonAce.IsCallback.ToString());
                        return;
                    }
                }

                // Create a new ACE for the account.
                logger.InfoFormat("No CommonAce for account '{0}' found.", accountName);
                logger.InfoFormat("Create CommonAce for account '{0}' with access rights '{1}' and ACE flags '{2}'.",accountName, (int)accessRights, aceFlags);
                CommonAce commonAceAccount = new CommonAce(aceFlags, AceQualifier.AccessAllowed, (int)accessRights, securityIdentifierAccount, false, null);


                // Insert new ACE for account.
                logger.InfoFormat("Insert CommonAce for account '{0}' in RawSecurityDescriptor.", accountName);
                // Inserting at index Count appends the new allow ACE after every existing entry,
                // including any deny entries.
                sd.DiscretionaryAcl.InsertAce(sd.DiscretionaryAcl.Count, commonAceAccount);


                // Create new byte array.
                logger.InfoFormat("Create new byte array for RawSecurityDescriptor. BytesCount: {0}", sd.BinaryLength);
                // The buffer is sized after the insert because BinaryLength grows with the new
                // ACE. An old-sized buffer would make GetBinaryForm throw.
                wmiSecDescriptor = new byte[sd.BinaryLength];

                // Update existing byte array.
                logger.Info("Convert the changed RawSecurityDescriptor to the byte array.");
                sd.GetBinaryForm(wmiSecDescriptor, 0);


                // Release outBaseObj.
                wmiOutBaseObj.Dispose();
                wmiOutBaseObj = null;

                // Set SecurityDescriptor.
                wmiSdMethod = "SetSD";

                // Get method parameters.
                logger.InfoFormat("Get method parameters for method '{0}'.", wmiSdMethod);
                // A fresh input parameter object from the class is required. The SD output object
                // was already released and cannot be passed back.
                wmiInBaseObj = wmiMc.GetMethodParameters(wmiSdMethod);
                if (wmiInBaseObj == null)
                {
                    string text = string.Format("The method parameters for method '{0}' are null.", wmiSdMethod);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Set IN parameter value.
                logger.InfoFormat("Set method parameter '{0}'.", "SD");
                // The rewritten byte array is sent, not the RawSecurityDescriptor object.
                wmiInBaseObj.SetPropertyValue("SD", wmiSecDescriptor);


                // Invoke method.
                logger.InfoFormat("Invoke method '{0}' with parameters.", wmiSdMethod);
                wmiOutBaseObj = wmiMc.InvokeMethod(wmiSdMethod, wmiInBaseObj, null);

                // Check out ManagementBaseObject.
                if (wmiOutBaseObj == null)
                {
                    string text = string.Format("The output parameters for method '{0}' are null.", wmiSdMethod);
                    logger.Error(text);
                    throw new Exception(text);
                }

                // Check ReturnValue.
                returnValue = wmiOutBaseObj.GetPropertyValue("returnValue");
                if (returnValue == null)
                {
                    string text = string.Format("The return value object of method '{0}' is null.", wmiSdMethod);
                    logger.Error(text);
                    throw new Exception(text);
                }

                retVal = (uint)returnValue;
                if (retVal != 0)
                {
                    string text = string.Format("The SecurityDescriptor for '{0}' could not be set. WMI Return Code: {1}", scope, retVal);
                    logger.Error(text);
                    throw new Exception(text);
                }

                logger.InfoFormat("Added account '{0}' to the security of the namespace '{1}'.", accountName, scope);
            }
            finally
            {
                // Release wmiOutBaseObj.
                if (wmiOutBaseObj != null)
                {
                    wmiOutBaseObj.Dispose();
                }

                // Release wmiInBaseObj.
                if (wmiInBaseObj != null)
                {
                    wmiInBaseObj.Dispose();
                }

                // Release ManagementClass.
                if (wmiMc != null)
                {
                    wmiMc.Dispose();
                }

                logger.Trace("AddAccountToSecurityOfNamespace...finished.");
            }
        }

        /// <summary>
        /// Gets the SecurityIdentifier according to a Account name.
        /// </summary>
        /// <param name="accountName">The account name.</param>
        /// <returns>Returns the SecurityIdentifier of the account name.</returns>
        public static SecurityIdentifier GetAccountSid(string accountName)
        {
            logger.Trace("GetAccountSid...");

            try
            {
                if (string.IsNullOrEmpty(accountName))
                {
                    logger.Error("The parameter 'accountName' is null or empty.");
                    throw new ArgumentNullException("accountName");
                }


                // Create NTAccount.
                logger.InfoFormat("Create NTAccount for '{0}'.", accountName);
                NTAccount ntAccount = new NTAccount(accountName);


                // Translate NTAccount to SecurityIdentifier.
                logger.InfoFormat("Translate NTAccount '{0}' to SecurityIdentifier.", accountName);
                // Translate throws IdentityNotMappedException when the name cannot be resolved.
                // The null check below covers only a null result.
                IdentityReference identityReference = ntAccount.Translate(typeof(SecurityIdentifier));
                if (identityReference == null)
                {
                    string text = string.Format("The IdentityReference of NTAccount '{0}' is null.", accountName);
                    logger.Error(text);
                    throw new Exception(text);
                }


                // Get the SecurityIdentifier from IdentityReference.
                logger.Info("Get SecurityIdentifier from IdentityReference.");
                SecurityIdentifier securityIdentifier = identityReference as SecurityIdentifier;
                if (securityIdentifier == null)
                {
                    string text = "The IdentityReference of NTAccount '{0}' is not an SecurityIdentifier.";
                    logger.Error(text);
                    throw new Exception(text);
                }

                logger.InfoFormat("Got SecurityIdentifier of NTAccount '{0}'.", accountName);
                return securityIdentifier;
            }
            finally
            {
                logger.Trace("GetAccountSid...finished.");
            }
        }

        #region WQL Escape

        /// <summary>
        /// Escapes a value, so it can be used in the WQL query string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the escaped value.</returns>
        public static string EscapeValueForWqlWhere(string value)
        {
            logger.Trace("EscapeValueForWqlWhere...");

            // Null and empty values both come back as an empty string, so the caller always gets a
            // non-null result.
            if (string.IsNullOrEmpty(value))
            {
                logger.Info("Value is empty.");
                logger.Trace("EscapeValueForWqlWhere...finished.");
                return string.Empty;
            }

            logger.InfoFormat("Value: '{0}'", value);

            // Escape single quote with second single quote.
            value = value.Replace("'", "''");

            // The backslash '\' must be escaped as '\\'.
            value = value.Replace(@"\", @"\\");

            logger.InfoFormat("Escaped value: '{0}'", value);
            logger.Trace("EscapeValueForWqlWhere...finished.");
            return value;
        }

        /// <summary>
        /// Escapes a value, so it can be used in a WQL query string with LIKE.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the escaped value.</returns>
        public static string EscapeLikeValueForWqlWhere(string value)
        {
            logger.Trace("EscapeLikeValueForWqlWhere...");

            if (string.IsNullOrEmpty(value))
            {
                logger.Info("Value is empty.");
                logger.Trace("EscapeLikeValueForWqlWhere...finished.");
                return string.Empty;
            }

            logger.InfoFormat("Value: '{0}'", value);

            // The backslash '\' must be escaped as '\\'.
            value = value.Replace(@"\", @"\\");

            // Build new string.
            StringBuilder stringBuilder = new StringBuilder(value.Length);
            // Each wildcard and bracket becomes a one-character bracket class, so it matches
            // literally. Example: a%b'c becomes a[%]b\'c.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\'':
                        // Escape single quote with backslash.
                        stringBuilder.Append(@"\'");
                        break;
                    
                    // WQL-SPECIFIC WILDCARDS MUST BE SPECIFIED LIKE THIS: "[%]", "[*]", "[[]", "[]]".

                    case '%':
                        // Escape percentage sign with brackets in LIKE queries.
                        stringBuilder.Append("[%]");
                        break;

                    case '*':
                        // Escape asterisk sign with brackets in LIKE queries.
                        stringBuilder.Append("[*]");
                        break;

                    case '[':
                        // Escape left bracket with brackets in LIKE queries.
                        stringBuilder.Append("[[]");
                        break;

                    case ']':
                        // Escape right bracket with brackets in LIKE queries.
                        stringBuilder.Append("[]]");
                        break;

                    default:
                        stringBuilder.Append(c);
                        break;
                }
            }
            value = stringBuilder.ToString();

            logger.InfoFormat("Escaped value: '{0}'", value);
            logger.Trace("EscapeLikeValueForWqlWhere...finished.");
            return value;
        }

        #endregion

        #endregion
    }
}
