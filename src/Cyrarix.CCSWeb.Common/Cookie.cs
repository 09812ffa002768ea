/*
 * Keeps per-user settings for the web application as encrypted strings, each under its own fixed
 * key, in both the ASP.NET session and a browser cookie. Property getters read through
 * GetSessionValue, which prefers the session, falls back to the request cookie and copies a cookie
 * value into the session for later reads. Setters go through SetSessionValue, which writes the
 * encrypted value to the session and to the response cookie. CookieEncryption does both
 * directions, so stored values are cipher text, and a value missing from both places throws
 * ConfigException instead of returning null.
 */
using System;
using System.Web;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Logging;

namespace Cyrarix.CCSWeb.Common
{
    public class Cookie
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private static readonly string[] lineSeparator = new[] { Environment.NewLine };
        private static readonly string[] valueSeparator = new[] { "," };

		/// <summary>
		/// Each key string serves as both the session key and the cookie name for one property.
		/// </summary>
		private const string cookieServerNameKeyName = "{A26DF8ED-ECD1-44FC-937C-303C7C6405E2}";
        private const string cookiePublishingServicesKeyName = "{C915ABF9-4614-42EC-9462-FB920AA18F7C}";
        private const string cookieAdamProtocolKeyName = "{64C8290B-EB71-4113-BF2A-2F602120F75D}";
        private const string cookieAdamServerNameKeyName = "{CE3B7F5F-ADFB-4321-95AB-BF4899E6DA52}";
        private const string cookieAdamServerPortKeyName = "{27693566-DC6B-44E5-8D5E-6BA84F876E4E}";
        private const string cookieAdamPartitionNameKeyName = "{752761DE-15EE-47C2-8E09-2E689E9A27F8}";
        private const string cookieAdamRdnUsersName = "{E69D9966-5CFB-443C-953D-53AA91EB8325}";
        private const string cookieAdamRdnDevicesName = "{1B8D2A40-A685-400A-8ECB-EE41A3E57871}";
        private const string cookieAdamRdnServersName = "{0D1C409C-41E0-4F5C-89A0-98B4DEC4F953}";
		private const string cookieDatabaseMainConnectionString = "{F5B2E12C-1F87-45C6-9B02-21516D60A83B}";
		private const string cookieCyrarixPushAddress = "{F3D1BB11-2BDA-4770-B1B0-FDD219976E05}";
        private const string cookieCCASProxyAddress = "{F6D02308-2A3F-4891-883C-A25AC78DDD8B}";
        private const string ccsUserPortalUserName = "{7CC26C98-2DDE-4D12-B245-C5A5FE5D3295}";
        private const string ccsUserPortalUserPassword = "{D6BFD1A7-F84B-4540-ABC3-31C05D120089}";
        /// <summary>
        /// Static, so an assigned context is shared by every thread and request until it is set
        /// back to null.
        /// </summary>
        private static HttpContext currentHttpContext;

        public static HttpContext CurrentHttpContext
        {
            // Falls back to HttpContext.Current only while no context has been assigned.
            get { return (currentHttpContext ?? HttpContext.Current); }
            set { currentHttpContext = value; }
        }


        public static string ServerName
        {
            get
            {
                return GetSessionValue(cookieServerNameKeyName);
            }
            set
            {
                SetSessionValue(cookieServerNameKeyName, value);
            }
        }

        public static string AdamProtocol
        {
            get
            {
                return GetSessionValue(cookieAdamProtocolKeyName);
            }
            set
            {
                SetSessionValue(cookieAdamProtocolKeyName, value);
            }
        }

        public static string AdamServerName
        {
            get
            {
                return GetSessionValue(cookieAdamServerNameKeyName);
            }
            set
            {
                SetSessionValue(cookieAdamServerNameKeyName, value);
            }
        }

        public static uint AdamServerPort
        {
            get
            {
                // The port is kept as its decimal text, for example 50000 is stored as "50000"
                // before encryption, and parsed back on read.
                return GetSessionValueUInt(cookieAdamServerPortKeyName);
            }
            set
            {
                SetSessionValue(cookieAdamServerPortKeyName, value.ToString());
            }
        }

        public static string AdamPartitionName
        {
            get
            {
                return GetSessionValue(cookieAdamPartitionNameKeyName);
            }
            set
            {
                SetSessionValue(cookieAdamPartitionNameKeyName, value);
            }
        }

        public static string AdamRdnUsers
        {
            get
            {
                return GetSessionValue(cookieAdamRdnUsersName);
            }
            set
            {
                SetSessionValue(cookieAdamRdnUsersName, value);
            }
        }

        public static string AdamRdnDevices
        {
            get
            {
                return GetSessionValue(cookieAdamRdnDevicesName);
            }
            set
            {
                SetSessionValue(cookieAdamRdnDevicesName, value);
            }
        }

        public static string AdamRdnServers
        {
            get
            {
                return GetSessionValue(cookieAdamRdnServersName);
            }
            set
            {
                SetSessionValue(cookieAdamRdnServersName, value);
            }
        }

		public static string DatabaseMainConnectionString
		{
			get
			{
				return GetSessionValue(cookieDatabaseMainConnectionString);
			}
			set
			{
				SetSessionValue(cookieDatabaseMainConnectionString, value);
			}
		}

		public static string CyrarixPushAddress
		{
			get
			{
				return GetSessionValue(cookieCyrarixPushAddress);
			}
			set
			{
				SetSessionValue(cookieCyrarixPushAddress, value);
			}
		}

        public static string CCASProxyAddress
        {
            get
            {
                return GetSessionValue(cookieCCASProxyAddress);
            }
            set
            {
                SetSessionValue(cookieCCASProxyAddress, value);
            }
        }

        public static string CCSUserPortalCurrentUser
        {
            get
            {
                return GetSessionValue(ccsUserPortalUserName);
            }
            set
            {
                SetSessionValue(ccsUserPortalUserName, value);
            }
        }

        public static string CCSUserPortalCurrentUsersPassword
        {
            get
            {
                return GetSessionValue(ccsUserPortalUserPassword);
            }
            set
            {
                // Unlike the other setters this writes only to the session and sets no cookie, so
                // once the session is gone the getter finds nothing and throws ConfigException
                // unless a cookie with that name already exists.
                var context = CurrentHttpContext;

                if (context.Session != null)
                {
                    // A null password is stored as the encryption of an empty string, which is
                    // itself empty, so the getter then returns an empty string.
                    context.Session.Add(ccsUserPortalUserPassword, CookieEncryption.Encrypt(value ?? string.Empty));
                }
            }
        }


        /// <summary>
        /// Gets the session value.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <returns>The decrypted session value.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        private static string GetSessionValue(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            // Every context access below throws NullReferenceException when neither an assigned
            // context nor HttpContext.Current exists.
            var context = CurrentHttpContext;
			HttpCookie cookie = null;

            // Look up session varialbe not cookie (cookie not set reliably last time...)
            if (context.Session != null)
            {
                // Session entries hold encrypted text, so a hit is decrypted before it is
                // returned.
                var sessionValue = context.Session[keyName];

                if (sessionValue != null)
                {
                    return CookieEncryption.Decrypt(sessionValue.ToString());
                }
            }
            
            // get decryptedValue
            cookie = context.Request.Cookies[keyName];
            
            // Reached only when the session has no entry; the exception names the key as the
            // missing item.
            if (cookie == null)
            {
                throw new ConfigException(ConfigException.ErrorCodes.NecessariesMissing, new System.Collections.Generic.List<string>() { keyName });
            }

            var decryptedValue = CookieEncryption.Decrypt(cookie.Value);
			
			if (context.Session != null)
			{
				// Caches the still-encrypted cookie text so the next read of this key is served
				// from the session and needs no cookie.
				context.Session.Add(keyName, cookie.Value); // encrypted value
			}

            return decryptedValue;
        }

        private static uint GetSessionValueUInt(string keyName)
        {
            // Convert.ToUInt32 on an empty string throws FormatException, so an empty stored value
            // fails here rather than reading as zero.
            return Convert.ToUInt32(GetSessionValue(keyName));
        }

        /// <summary>
        /// Sets the session value.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">keyName could not be null or empty. But value can be empty string or null.</exception>
        private static void SetSessionValue(string keyName, string value)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            // Null becomes empty, which Encrypt turns into an empty string, so reading it back
            // yields an empty string rather than null.
            if (value == null)
            {
                value = string.Empty;
            }

            var encryptedValue = CookieEncryption.Encrypt(value);
            var context = CurrentHttpContext;

            if (context.Session != null)
            {
                context.Session.Add(keyName, encryptedValue);
            }

            // The cookie is written on every call, even when a session exists, so the value
            // survives loss of the session and GetSessionValue can restore it from the request.
            var cookie = new HttpCookie(keyName, encryptedValue);
            context.Response.SetCookie(cookie);
        }
    }
}
