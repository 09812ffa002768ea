/*
 * Plain static wrapper that forwards to the GetPropertyValueAsSid extension, for callers that use
 * an ordinary method call.
 */
using System.DirectoryServices;
using Cyrarix.Common.Repository.Extensions;

namespace Cyrarix.Common.Repository.Helper
{
    public static class DirectoryEntryHelper
    {
        public static string GetPropertyValueAsSid(DirectoryEntry directoryEntry, string propertyName)
        {
            return directoryEntry.GetPropertyValueAsSid(propertyName);
        }
    }
}
