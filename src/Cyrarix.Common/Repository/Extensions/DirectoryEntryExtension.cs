using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository.Extensions
{
    /// <summary>
    /// Reads and writes directory entry properties. Values are written in LDAP syntax, so booleans
    /// become TRUE/FALSE and times generalized time (UTC).
    /// </summary>
    public static class DirectoryEntryExtension
    {
        /// <summary>
        /// A licence stays taken for 28 days after the user was enabled.
        /// </summary>
        private const int licenseBlockDays = 28;

        /// <summary>
        /// The write format has a literal .0 fraction and a Z suffix. A time is first converted to
        /// UTC and then written as fourteen digits followed by .0Z.
        /// </summary>
        private const string generalizedTimeFormat = "yyyyMMddHHmmss.0Z";

        /// <summary>
        /// Accepted read formats are the write format, one or three fraction digits, or no fraction
        /// at all. Text in any other shape reads as null.
        /// </summary>
        private static readonly string[] generalizedTimeFormats = { "yyyyMMddHHmmss.0Z", "yyyyMMddHHmmss.fZ", "yyyyMMddHHmmssZ", "yyyyMMddHHmmss.fffZ" };

        /// <summary>
        /// A SID kept as bytes (Active Directory) or as text; null when the property is missing.
        /// </summary>
        public static string GetPropertyValueAsSid(this DirectoryEntry directoryEntry, string propertyName)
        {
            // Active Directory can return a SID as a byte array. The SecurityIdentifier
            // constructor reads it from offset 0, and Value gives its S-1-… text form.
            var value = GetValue(directoryEntry, propertyName);
            if (value is byte[] bytes)
            {
                return new SecurityIdentifier(bytes, 0).Value;
            }

            // Any other value is treated as text already and passed through ToString. A missing
            // property gives null.
            return value?.ToString();
        }

        public static string GetPropertyValueAsString(this DirectoryEntry directoryEntry, string propertyName)
        {
            return GetValue(directoryEntry, propertyName)?.ToString();
        }

        /// <summary>
        /// Null when the property is missing or not a boolean.
        /// </summary>
        public static bool? GetPropertyValueAsBool(this DirectoryEntry directoryEntry, string propertyName)
        {
            var value = GetValue(directoryEntry, propertyName);
            // A native boolean is returned as is. Otherwise bool.TryParse reads text such as TRUE
            // or false case-insensitively, and anything else gives null.
            if (value is bool b)
            {
                return b;
            }

            if (bool.TryParse(value?.ToString(), out var parsed))
            {
                return parsed;
            }

            return null;
        }

        /// <summary>
        /// Sets the property to one value; null clears it.
        /// </summary>
        public static void SetSingleValue(this DirectoryEntry directoryEntry, string propertyName, object value)
        {
            var property = directoryEntry.Properties[propertyName];
            if (value == null)
            {
                // Clear removes every value, so passing null deletes the attribute instead of
                // writing an empty value.
                property.Clear();
                return;
            }

            if (value is bool b)
            {
                // The upper-case TRUE and FALSE written here are what GetPropertyValueAsBool
                // parses back.
                property.Value = b ? "TRUE" : "FALSE";
            }
            else if (value is DateTime time)
            {
                // ToUniversalTime treats a time of Unspecified kind as local. A UTC-kind time is
                // written unchanged, and the output matches the first read format.
                property.Value = time.ToUniversalTime().ToString(generalizedTimeFormat, CultureInfo.InvariantCulture);
            }
            else
            {
                property.Value = value;
            }
        }

        /// <summary>
        /// The AD LDS user entry as a UserDomainModel.
        /// </summary>
        public static UserDomainModel ToDomain(this DirectoryEntry directoryEntry)
        {
            // The same SID string fills both UserID and SecurityIdentifier.
            var securityIdentifier = directoryEntry.GetPropertyValueAsSid(ActiveDirectoryUserProperties.SecurityIdentifier);
            var enabledTime = GetPropertyValueAsDateTime(directoryEntry, ActiveDirectoryUserProperties.DalroToTime);
            // This is null when no enabled time is stored. For an entry enabled 10 days ago, the
            // block lasts 18 more days.
            var blockedUntil = enabledTime?.AddDays(licenseBlockDays);

            // A missing boolean counts as false. EnabledActiveDirectory inverts the disabled flag,
            // so a missing flag means enabled. IsBlocked compares a nullable, so with no enabled
            // time the user is not blocked, and EnabledTime falls back to default(DateTime).
            return new UserDomainModel
            {
                SecurityIdentifier = securityIdentifier,
                UserID = securityIdentifier,
                Name = directoryEntry.GetPropertyValueAsString(ActiveDirectoryUsersAndGroupsProperties.Name),
                DisplayName = directoryEntry.GetPropertyValueAsString(ActiveDirectoryUserProperties.DisplayName),
                LogonName = directoryEntry.GetPropertyValueAsString(ActiveDirectoryUserProperties.LogonName),
                EmailAddress = directoryEntry.GetPropertyValueAsString(ActiveDirectoryUserProperties.EmailAddress),
                DistinguishedName = directoryEntry.GetPropertyValueAsString(ActiveDirectoryUserProperties.DistinguishedName),
                CbRoot = directoryEntry.GetPropertyValueAsString(Constants.AdLds.User.DalroToCbRoot),
                EnabledDalroTo = directoryEntry.GetPropertyValueAsBool(ActiveDirectoryUserProperties.DalroTo) ?? false,
                EnabledMobilePrint = directoryEntry.GetPropertyValueAsBool(ActiveDirectoryUserProperties.DalroToMobilePrintServerEnabled) ?? false,
                EnabledActiveDirectory = !(directoryEntry.GetPropertyValueAsBool(ActiveDirectoryUserProperties.DisabledFlag) ?? false),
                IsMarkedForDeletion = directoryEntry.GetPropertyValueAsBool(ActiveDirectoryUserProperties.IsMarkedForDeletion) ?? false,
                EnabledTime = enabledTime ?? default,
                BlockedUntil = blockedUntil,
                IsBlocked = blockedUntil > DateTime.UtcNow,
                UserSyncTime = GetPropertyValueAsDateTime(directoryEntry, Constants.AdLds.User.DalroToTpUserSyncTime)
            };
        }

        public static IEnumerable<UserDomainModel> ToDomain(this IEnumerable<DirectoryEntry> directoryEntries)
        {
            // The mapping runs only when the result is enumerated, and it runs again on each
            // enumeration.
            return directoryEntries.Select(entry => entry.ToDomain());
        }

        private static object GetValue(DirectoryEntry directoryEntry, string propertyName)
        {
            // A null entry and an absent property both read as null, and each typed getter maps
            // null to its own empty result.
            if (directoryEntry == null || !directoryEntry.Properties.Contains(propertyName))
            {
                return null;
            }

            // Value is a single object when the property holds one value and an array when it
            // holds several.
            return directoryEntry.Properties[propertyName].Value;
        }

        private static DateTime? GetPropertyValueAsDateTime(DirectoryEntry directoryEntry, string propertyName)
        {
            var value = GetValue(directoryEntry, propertyName);
            if (value is DateTime time)
            {
                // A native DateTime is converted to UTC; a time of Unspecified kind counts as
                // local.
                return time.ToUniversalTime();
            }

            // AssumeUniversal reads the text as UTC, and AdjustToUniversal keeps the parsed result
            // in UTC kind rather than local.
            if (DateTime.TryParseExact(value?.ToString(), generalizedTimeFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
            {
                return parsed;
            }

            return null;
        }
    }
}
