/*
 * Reads, searches, deletes and edits the user objects of the AD LDS partition, with every search
 * rooted at repository.UsersPath. Single lookups go through FindOne, which returns a new
 * DirectoryEntry built from the found path, or null; GetUser, GetUserPath, DeleteUser and
 * CheckUserState all rest on it. Lists go through FindAll with subtree scope: GetUsers sorts in
 * memory, while GetUsersCollection lets the server sort. ChangeCbRoot takes its value from the
 * mobile print server store of the same repository.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Extensions;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;
using static Enums;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The users in the AD LDS partition (class User under the users container).
    /// </summary>
    public class UserStore : IUserStore
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// Supplies UsersPath for each search and, in ChangeCbRoot, the mobile print server store.
        /// </summary>
        private readonly IRepository repository;

        public UserStore(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Returns a new entry for the User object with this SID, or null when none matches. The
        /// caller disposes it, as DeleteUser and CheckUserState do with using.
        /// </summary>
        public DirectoryEntry GetUser(string securityIdentifier)
        {
            logger.Trace("GetUser ... entering");
            try
            {
                return FindOne(SidFilter(securityIdentifier));
            }
            finally
            {
                logger.Trace("GetUser ... leaving");
            }
        }

        /// <summary>
        /// The entries are read into a list, so the caller may count them and then dispose each.
        /// The sort is done here on the loaded values.
        /// </summary>
        public IEnumerable<DirectoryEntry> GetUsers(string filter, IEnumerable<string> requestedProperties = null, string sortProperty = null)
        {
            logger.Trace("GetUsers ... entering");
            try
            {
                // The list is copied so that the sort property can be added without touching the
                // caller's sequence. For example, ["displayName"] with sort "cn" loads displayName
                // and cn. When the list is null or empty, nothing is added, and FindAll leaves
                // PropertiesToLoad empty, which loads every attribute.
                var properties = requestedProperties?.ToList();
                if (properties != null && properties.Count > 0 && sortProperty != null && !properties.Contains(sortProperty))
                {
                    properties.Add(sortProperty);
                }

                // No sort is passed to FindAll, so the server returns results unordered. The using
                // disposes the collection only after the entries below have been built from paths.
                using (var results = FindAll(filter, properties, null))
                {
                    // The results are copied before the collection is disposed.
                    IEnumerable<SearchResult> found = results.Cast<SearchResult>().ToList();
                    if (sortProperty != null)
                    {
                        // The key is the first value of the property as a string. A result without
                        // the property gets null, which this comparer orders before any string, so
                        // "bob", none, "Alice" come out as none, "Alice", "bob". OrderBy is
                        // deferred and runs at the ToList below, while results is still open.
                        found = found.OrderBy(result => result.Properties[sortProperty].Count > 0 ? result.Properties[sortProperty][0]?.ToString() : null, StringComparer.OrdinalIgnoreCase);
                    }

                    // Each entry gets its own connection: an entry from GetDirectoryEntry shares
                    // the search's, and disposing one would close it for the rest.
                    return found.Select(result => new DirectoryEntry(result.Path)).ToList();
                }
            }
            finally
            {
                logger.Trace("GetUsers ... leaving");
            }
        }

        /// <summary>
        /// Throws ObjectNotFound, carrying the SID, when no user matches. DeleteTree removes the
        /// object together with anything beneath it.
        /// </summary>
        public void DeleteUser(string securityIdentifier)
        {
            logger.Trace("DeleteUser ... entering");
            try
            {
                using (var userEntry = GetUser(securityIdentifier))
                {
                    if (userEntry == null)
                    {
                        throw new AdamException(AdamException.ErrorCodes.ObjectNotFound, new List<string> { securityIdentifier });
                    }

                    userEntry.DeleteTree();
                    logger.Info($"Deleted user '{securityIdentifier}'.");
                }
            }
            finally
            {
                logger.Trace("DeleteUser ... leaving");
            }
        }

        /// <summary>
        /// An empty address is passed on as null, the same as a null one. The caller owns
        /// userEntry, and it is not disposed here.
        /// </summary>
        public void ChangeEMailAddress(string emailAddress, DirectoryEntry userEntry)
        {
            logger.Trace("ChangeEMailAddress ... entering");
            try
            {
                userEntry.SetSingleValue(Constants.AdLds.User.DalroToCbeMailAddress, string.IsNullOrEmpty(emailAddress) ? null : emailAddress);
                userEntry.CommitChanges();
            }
            finally
            {
                logger.Trace("ChangeEMailAddress ... leaving");
            }
        }

        /// <summary>
        /// Gives the user the cbRoot of the registered mobile print server; without a server or
        /// a cbRoot there the user is left as is.
        /// </summary>
        public void ChangeCbRoot(DirectoryEntry directoryEntry)
        {
            logger.Trace("ChangeCbRoot ... entering");
            try
            {
                // A null server from GetMobileServer becomes a null cbRoot through ?., and so
                // takes the early return.
                var cbRoot = repository.MobilePrintServerStore.GetMobileServer()?.CbRoot;
                if (string.IsNullOrEmpty(cbRoot))
                {
                    logger.Info("No cbRoot on the mobile print server.");
                    return;
                }

                directoryEntry.SetSingleValue(Constants.AdLds.User.DalroToCbRoot, cbRoot);
                directoryEntry.CommitChanges();
            }
            finally
            {
                logger.Trace("ChangeCbRoot ... leaving");
            }
        }

        public SearchResultCollection GetUsersCollection(string filter = null, List<string> requestedProperties = null, string sortProperty = null)
        {
            logger.Trace("GetUsersCollection ... entering");
            try
            {
                // Unlike GetUsers, the sort property goes to the server here. A null filter
                // selects every User object. The returned collection is the caller's to dispose.
                var results = FindAll(filter, requestedProperties, sortProperty);

                // Under Mono every result's entry (GetDirectoryEntry) shares the search's
                // connection, and disposing one closes it for the rest: their properties are read
                // now, while it is open.
                foreach (SearchResult result in results)
                {
                    _ = result.GetDirectoryEntry().Properties.Count;
                }

                return results;
            }
            finally
            {
                logger.Trace("GetUsersCollection ... leaving");
            }
        }

        /// <summary>
        /// The user is looked up by its user principal name or, as callers also pass, its SID.
        /// </summary>
        public string GetUserPath(string userPrincipalName)
        {
            logger.Trace("GetUserPath ... entering");
            try
            {
                // One escaped value fills both the UPN and the SID terms, so a single search
                // matches whichever form the caller passed.
                var value = userPrincipalName.EscapeLdapSearchFilter();
                var filter = $"(&(objectClass={Constants.AdLds.User.DalroToUser})(|({ActiveDirectoryUserProperties.UserPrincipalName}={value})({ActiveDirectoryUserProperties.SecurityIdentifier}={value})))";
                using (var userEntry = FindOne(filter))
                {
                    if (userEntry == null)
                    {
                        // The exception carries the unescaped input.
                        throw new AdamException(AdamException.ErrorCodes.ObjectNotFound, new List<string> { userPrincipalName });
                    }

                    // Path is read before the using disposes the entry.
                    return userEntry.Path;
                }
            }
            finally
            {
                logger.Trace("GetUserPath ... leaving");
            }
        }

        /// <summary>
        /// NotFound when not imported; Disabled when marked for deletion or disabled in AD;
        /// DalroToUser when enabled for DalroTo or personal printing; otherwise CCSUser.
        /// </summary>
        public AdamUserState CheckUserState(string securityIdentifier)
        {
            logger.Trace("CheckUserState ... entering");
            try
            {
                using (var userEntry = GetUser(securityIdentifier))
                {
                    if (userEntry == null)
                    {
                        return AdamUserState.NotFound;
                    }

                    // The disabled checks come before the enabled ones, so a user who is marked
                    // for deletion but still enabled for DalroTo reports Disabled. Comparing with
                    // true makes a null result count as not set.
                    if (userEntry.GetPropertyValueAsBool(Constants.AdLds.User.DalroToCCIsMarkedForDeletion) == true || userEntry.GetPropertyValueAsBool(Constants.AdLds.Global.MsDSUserAccountDisabled) == true)
                    {
                        return AdamUserState.Disabled;
                    }

                    if (userEntry.GetPropertyValueAsBool(Constants.AdLds.User.DalroToTpUserEnabled) == true || userEntry.GetPropertyValueAsBool(Constants.AdLds.User.DalroToPPEnabled) == true)
                    {
                        return AdamUserState.DalroToUser;
                    }

                    // Reached by an imported user whose flags are all false or missing.
                    return AdamUserState.CCSUser;
                }
            }
            finally
            {
                logger.Trace("CheckUserState ... leaving");
            }
        }

        /// <summary>
        /// The SID goes through EscapeLdapSearchFilter before it is placed in the filter; the
        /// result is also limited to objects of class User.
        /// </summary>
        private string SidFilter(string securityIdentifier)
        {
            return $"(&(objectClass={Constants.AdLds.User.DalroToUser})({ActiveDirectoryUserProperties.SecurityIdentifier}={securityIdentifier.EscapeLdapSearchFilter()}))";
        }

        /// <summary>
        /// A null or empty filter falls back to all User objects. A null property list leaves
        /// PropertiesToLoad empty. A non-null sortProperty asks the server for ascending order. The
        /// filter actually used is logged at Info level.
        /// </summary>
        private SearchResultCollection FindAll(string filter, List<string> requestedProperties, string sortProperty)
        {
            var searcher = new DirectorySearcher(new DirectoryEntry(repository.UsersPath))
            {
                Filter = string.IsNullOrEmpty(filter) ? $"(objectClass={Constants.AdLds.User.DalroToUser})" : filter,
                SearchScope = SearchScope.Subtree
            };
            if (requestedProperties != null)
            {
                searcher.PropertiesToLoad.AddRange(requestedProperties.ToArray());
            }

            if (sortProperty != null)
            {
                searcher.Sort = new SortOption(sortProperty, SortDirection.Ascending);
            }

            logger.Info($"Filter: {searcher.Filter}");
            return searcher.FindAll();
        }

        /// <summary>
        /// Root and searcher are disposed on return. The returned entry is built from result.Path,
        /// so it does not depend on them. When several objects match, DirectorySearcher.FindOne
        /// gives the first of them.
        /// </summary>
        private DirectoryEntry FindOne(string filter)
        {
            using (var root = new DirectoryEntry(repository.UsersPath))
            using (var searcher = new DirectorySearcher(root, filter))
            {
                var result = searcher.FindOne();
                return result == null ? null : new DirectoryEntry(result.Path);
            }
        }
    }
}
