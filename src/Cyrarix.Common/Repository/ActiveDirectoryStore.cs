/*
 * Resolves Active Directory users by SID, user principal name or SAM account name, and lists the
 * SIDs of a group's members, searching every domain the store knows about. The domain list is read
 * from a registry value if one is set, or is otherwise discovered by walking the current forest,
 * its child domains and its trust relationships. User data models are cached by SID, and the
 * domain list is cached under the key "domains", both in a 30-minute cache. Two dictionaries map
 * names to SIDs, so lookups by name reuse the SID cache, and removing a user from the cache prunes
 * those dictionaries. Directory calls run impersonated with the session handle from the
 * multi-tenancy config.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Helpers.Native;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Extensions;
using Cyrarix.Common.Repository.Helper;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Repository.Models;
using Cyrarix.Common.Services.Models;
using Microsoft.Win32;

namespace Cyrarix.Common.Repository
{
  using Cyrarix.Common.Models;
  using Cyrarix.Common.Services.Models;
  using System.Security.Principal;

  /// <summary>
  /// Owns the cache and its removal handler, so an instance should be disposed to detach the
  /// handler and release the cache.
  /// </summary>
  public class ActiveDirectoryStore : IActiveDirectoryStore, IDisposable
  {
    #region Fields

    /// <summary>
    /// Name of a multi-string registry value holding domain names. When it has entries, they
    /// replace forest discovery entirely and no blacklist is applied.
    /// </summary>
    private const string domainNamesRegKeyPropName = "DomainNames";

    /// <summary>
    /// Name of a multi-string registry value listing domains or forests to skip. It is read only
    /// when forest discovery runs.
    /// </summary>
    private const string domainNamesBlackListRegKeyPropName = "DomainNameBlackList";

    /// <summary>
    /// Win32 insufficient-buffer error code. LookupAccountSid reports it when the supplied buffers
    /// are too short, and it triggers the second, resized call.
    /// </summary>
    private const int errorInsufficientBuffer = 122;

    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

    /// <summary>
    /// Holds UserPrincipalDataModel entries keyed by SID string, and the whole domain list as one
    /// entry under "domains".
    /// </summary>
    private readonly IGenericCache cache;

    /// <summary>
    /// Maps a SAM account name to a SID, so a name lookup can go through the SID-keyed cache. Keys
    /// compare with the default case-sensitive string comparer.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> samAccountNameDictionary;

    /// <summary>
    /// Maps a user principal name to a SID, in the same way and with the same case-sensitive keys
    /// as the SAM dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> userPrincipalNameDictionary;

    private bool disposed;

    #endregion

    #region Constructors and Destructors

    public ActiveDirectoryStore()
    {
      // TimeSpan(0, 30, 0) is thirty minutes. That span applies to users and to the domain list
      // alike.
      this.cache = new GenericCache("activeDirectoryStore", new TimeSpan(0, 30, 0));
      // Cache evictions must reach OnCacheEntryRemoved so the name dictionaries do not keep SIDs
      // whose data is gone. Dispose removes this subscription.
      this.cache.CacheEntryRemoved += this.OnCacheEntryRemoved;
      this.samAccountNameDictionary = new ConcurrentDictionary<string, string>();
      this.userPrincipalNameDictionary = new ConcurrentDictionary<string, string>();
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Clears the user cache, the domain list and both name dictionaries together. The next lookup
    /// therefore rediscovers domains and queries the directory again.
    /// </summary>
    public void ResetCache()
    {
      logger.Trace(nameof(ResetCache) + " ... entering");

      try
      {
        this.cache.Clear();
        this.samAccountNameDictionary.Clear();
        this.userPrincipalNameDictionary.Clear();
      }
      finally
      {
        logger.Trace(nameof(ResetCache) + " ... leaving");
      }
    }

    #endregion

    #region Implementation of IDisposable

    public void Dispose()
    {
      this.Dispose(true);
      // No finalizer is shown, and the disposing false branch does nothing, so all cleanup happens
      // here.
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name='disposing'><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // A second Dispose call returns here and does not touch the already disposed cache.
      if (this.disposed)
      {
        return;
      }

      if (disposing && this.cache != null)
      {
        // The handler is detached before the cache is released, so this instance no longer
        // receives its removal events.
        this.cache.CacheEntryRemoved -= this.OnCacheEntryRemoved;
        this.cache.Dispose();
      }

      this.disposed = true;
    }

    /// <summary>
    /// Runs as a cache callback for every removed entry. Only user entries prune the dictionaries,
    /// and the domain list entry falls through. Any exception, for example from a null value or a
    /// null name key, is logged as a warning and never propagates into the cache.
    /// </summary>
    private void OnCacheEntryRemoved(object sender, CacheEntryRemoveArgs e)
    {
      try
      {
        var type = e.CacheEntryRemovedArguments.CacheItem.Value.GetType();

        if (type == typeof(UserPrincipalDataModel))
        {
          // Rechecks the type through a pattern match so that the model can be bound to a typed
          // variable.
          if (!(e.CacheEntryRemovedArguments.CacheItem.Value is UserPrincipalDataModel userPrincipalModel))
          {
            return;
          }

          // Removes the names recorded on the evicted model, so the next lookup by either name
          // goes back to the directory rather than to a SID with no cached data.
          this.userPrincipalNameDictionary.TryRemove(userPrincipalModel.UserPrincipalName, out _);
          this.samAccountNameDictionary.TryRemove(userPrincipalModel.SamAccountName, out _);

          return;
        }
      }
      catch (Exception exception)
      {
        logger.WarnException(string.Empty, exception);
      }
    }

    /// <summary>
    /// Returns the distinct SIDs of the group's direct members, in the order they are first seen.
    /// It then resolves each SID once so that the users are cached. The whole call runs
    /// impersonated, so multiTenancyConfig must not be null. An empty path throws
    /// ArgumentNullException, not ArgumentException.
    /// </summary>
    public IEnumerable<string> GetUserSidByGroupPath(
      string groupPath,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.GetUserSidByGroupPath)} ... entering");

      WindowsImpersonationContext winImpContext = null;

      try
      {
        // The check sits inside the try, so the finally still runs UnImpersonate and writes the
        // leaving trace when it throws.
        if (string.IsNullOrEmpty(groupPath))
        {
          throw new ArgumentNullException(nameof(groupPath));
        }

        var resultList = new List<string>();

        winImpContext =
          UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

        logger.Info($"Create DirectoryEntry for group path '{groupPath}'.");

        using (var groupEntry = new DirectoryEntry(groupPath))
        {
          // ADSI's Members method returns the group's member objects, and each one is wrapped in
          // its own DirectoryEntry to read objectSid.
          var membersList = (IEnumerable)groupEntry.Invoke("Members", null);

          foreach (var member in membersList)
          {
            using (var childEntry = new DirectoryEntry(member))
            {
              var sid = DirectoryEntryHelper.GetPropertyValueAsSid(childEntry, "objectSid");

              // List.Contains is a linear scan. It keeps only the first occurrence of each SID and
              // preserves their order.
              if (resultList.Contains(sid))
              {
                continue;
              }

              logger.Info($"Add user '{sid}' to list.");

              resultList.Add(sid);
            }
          }
        }

        // Each SID is resolved once so the user is cached and the name dictionaries are filled.
        // The returned models are discarded, and a SID that cannot be found as a user, such as a
        // nested group, is logged and skipped.
        foreach (var sidString in resultList)
        {
          try
          {
            this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
          }
          catch (AdException exception)
          {
            logger.WarnException(string.Empty, exception);
          }
        }

        logger.Info($"{resultList.Count} user(s) added to list.");

        return resultList;
      }
      finally
      {
        // Runs on every exit, including exceptions, so the thread's impersonated identity is
        // always reverted.
        UserImpersonation.UnImpersonate(winImpContext);

        logger.Trace($"{nameof(this.GetUserSidByGroupPath)} ... leaving");
      }
    }

    /// <summary>
    /// Same direct-member walk, but it runs under the caller's current identity and does not
    /// resolve or cache the users.
    /// </summary>
    public IEnumerable<string> GetUserSidsByGroupPath(string groupPath)
    {
      logger.Trace($"{nameof(this.GetUserSidByGroupPath)} ... entering");

      try
      {
        if (string.IsNullOrEmpty(groupPath))
        {
          throw new ArgumentNullException(nameof(groupPath));
        }

        var resultList = new List<string>();

        logger.Info($"Create DirectoryEntry for group path '{groupPath}'.");

        using (var groupEntry = new DirectoryEntry(groupPath))
        {
          var membersList = (IEnumerable)groupEntry.Invoke("Members", null);

          foreach (var member in membersList)
          {
            using (var childEntry = new DirectoryEntry(member))
            {
              var sid = DirectoryEntryHelper.GetPropertyValueAsSid(childEntry, "objectSid");

              if (resultList.Contains(sid))
              {
                continue;
              }

              logger.Info($"Add user '{sid}' to list.");

              resultList.Add(sid);
            }
          }
        }

        logger.Info($"{resultList.Count} user(s) added to list.");

        return resultList;
      }
      finally
      {
        logger.Trace($"{nameof(this.GetUserSidByGroupPath)} ... leaving");
      }
    }

    /// <summary>
    /// Collects the SIDs of users whose primary group is this group, then the group's direct
    /// members, and recurses into member groups. Primary-group members are found separately because
    /// Active Directory does not list them in a group's member attribute. Each recursive call
    /// impersonates and warms the cache for its own results as well.
    /// </summary>
    public IEnumerable<string> GetUserSidByGroupPathRecursive(
      string groupPath,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.GetUserSidByGroupPathRecursive)} ... entering");

      WindowsImpersonationContext winImpContext = null;

      try
      {
        if (string.IsNullOrEmpty(groupPath))
        {
          throw new ArgumentNullException(nameof(groupPath));
        }

        winImpContext =
          UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

        var resultList = new List<string>();

        logger.Info($"Create DirectoryEntry for group path '{groupPath}'.");

        using (var groupEntry = new DirectoryEntry(groupPath))
        {
          // The group's own SID is needed only to extract its RID for the primary group search.
          var groupSid = new SecurityIdentifier(DirectoryEntryHelper.GetPropertyValueAsSid(groupEntry, "objectSid"));

          // Captures the digits after the last dash of the SID, which is the relative ID. For
          // example, S-1-5-21-1-2-3-513 yields "513", which is the value that users'
          // primaryGroupID attribute holds.
          var regex = new Regex(@"^S.*-(\d+)$");
          var primaryGroupId = regex.Match(groupSid.Value).Groups[1].Value;

          using (var s = new DirectorySearcher(groupPath))
          {
            // Finds every object under the searcher's root whose primary group RID matches. Only
            // cn and objectSid are loaded.
            s.Filter = $"(primaryGroupID={primaryGroupId})";
            s.PropertiesToLoad.Add("cn");
            s.PropertiesToLoad.Add("objectSid");

            using (var searchResults = s.FindAll())
            {
              foreach (SearchResult result in searchResults)
              {
                resultList.Add(DirectoryEntryHelper.GetPropertyValueAsSid(result.GetDirectoryEntry(), "objectSid"));
              }
            }
          }

          var membersList = (IEnumerable)groupEntry.Invoke("Members", null);

          foreach (var member in membersList)
          {
            using (var childEntry = new DirectoryEntry(member))
            {
              var sidString = DirectoryEntryHelper.GetPropertyValueAsSid(childEntry, "objectSid");

              // The class name is compared ordinally, so only the exact lower-case "group" is
              // recursed into. The group's own SID is never added to the result.
              if (string.Compare(childEntry.SchemaClassName, "group", StringComparison.Ordinal) == 0)
              {
                var nestedGroupPath = childEntry.Path;

                var sidListInGroup =
                  this.GetUserSidByGroupPathRecursive(nestedGroupPath, multiTenancyConfig);

                resultList.AddRange(sidListInGroup);
                // The SIDs from the nested group are appended as returned, then the loop moves to
                // the next member.
                continue;
              }

              if (resultList.Contains(sidString))
              {
                continue;
              }

              logger.Info($"Add user '{sidString}' to list.");

              resultList.Add(sidString);
            }
          }
        }

        // Warms the cache and name dictionaries for every collected SID. A SID that is not a user
        // makes GetUserPrincipal throw AdException, which is logged and skipped.
        foreach (var sidString in resultList)
        {
          try
          {
            this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
          }
          catch (AdException exception)
          {
            logger.WarnException(string.Empty, exception);
          }
        }

        logger.Info($"{resultList.Count} user(s) added to list.");

        return resultList;
      }
      finally
      {
        UserImpersonation.UnImpersonate(winImpContext);

        logger.Trace($"{nameof(this.GetUserSidByGroupPathRecursive)} ... leaving");
      }
    }

    /// <summary>
    ///   Gets an item from the store by the security identifier.
    /// </summary>
    /// <param name="securityIdentifier">The identifier of the item.</param>
    /// <returns>The item.</returns>
    /// <exception cref="ArgumentNullException">The required parameter cannot be null.</exception>
    /// <remarks>
    ///   This is the preferred get method because this parameter is unique.
    /// </remarks>
    public UserPrincipalModel GetUserPrincipalBySid(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(GetUserPrincipalBySid)} ... entering");

      try
      {
        if (string.IsNullOrWhiteSpace(securityIdentifier))
        {
          throw new ArgumentNullException(nameof(securityIdentifier));
        }

        // The key is the SID text exactly as passed in. It must match the SecurityIdentifier
        // string that GetUserPrincipal stored.
        var item = this.cache.Get<UserPrincipalDataModel>(securityIdentifier);

        if (item is null)
        {
          // On a miss, the directory is searched by SID. That search also fills the cache and the
          // name dictionaries, so a repeat call within the cache span is served from memory.
          return this.GetUserPrincipal(IdentityType.Sid, securityIdentifier, multiTenancyConfig);
        }

        logger.Trace("Returning cached item.");

        return item.ToDomainModel();
      }
      finally
      {
        logger.Trace($"{nameof(GetUserPrincipalBySid)} ... leaving");
      }
    }

    /// <summary>
    ///   Gets an item from the store by the user principal name.
    /// </summary>
    /// <param name="userPrincipalName">The user domain principal name.</param>
    /// <returns>The item.</returns>
    /// <exception cref="ArgumentNullException">The required parameter cannot be null.</exception>
    public UserPrincipalModel GetUserPrincipalByUserPrincipalName(
      string userPrincipalName,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(GetUserPrincipalByUserPrincipalName)} ... entering");

      try
      {
        if (string.IsNullOrWhiteSpace(userPrincipalName))
        {
          throw new ArgumentNullException(nameof(userPrincipalName));
        }

        // A hit yields the SID and defers to the SID path. If the cached user has expired in the
        // meantime, that path re-queries the directory by SID. Keys are case-sensitive, so
        // "Alice@corp" and "alice@corp" are separate entries, and a miss falls through to a
        // directory search.
        if (this.userPrincipalNameDictionary.TryGetValue(userPrincipalName, out var sidString))
        {
          return this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
        }

        if (this.userPrincipalNameDictionary.TryGetValue(userPrincipalName, out sidString))
        {
          return this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
        }

        // The search by user principal name also records the user's names, so later calls with the
        // same spelling hit the dictionary.
        return this.GetUserPrincipal(IdentityType.UserPrincipalName, userPrincipalName, multiTenancyConfig);
      }
      finally
      {
        logger.Trace($"{nameof(GetUserPrincipalByUserPrincipalName)} ... leaving");
      }
    }

    /// <summary>
    ///   Gets an item from the store by the sam account name.
    /// </summary>
    /// <param name="samAccountName">The sam (compatible with previous versions) account name.</param>
    /// <returns>The item.</returns>
    /// <exception cref="ArgumentNullException">The required parameter cannot be null.</exception>
    public UserPrincipalModel GetUserPrincipalBySamAccountName(
      string samAccountName,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(GetUserPrincipalBySamAccountName)} ... entering");

      try
      {
        if (string.IsNullOrWhiteSpace(samAccountName))
        {
          throw new ArgumentNullException(nameof(samAccountName));
        }

        // Same dictionary-then-SID path as the user principal name lookup, keyed by SAM account
        // name.
        if (this.samAccountNameDictionary.TryGetValue(samAccountName, out var sidString))
        {
          return this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
        }

        if (this.samAccountNameDictionary.TryGetValue(samAccountName, out sidString))
        {
          return this.GetUserPrincipalBySid(sidString, multiTenancyConfig);
        }

        // The directory search here is by SAM account name. It throws AdException with
        // ObjectNotFound when no domain has the user.
        return this.GetUserPrincipal(IdentityType.SamAccountName, samAccountName, multiTenancyConfig);
      }
      finally
      {
        logger.Trace($"{nameof(GetUserPrincipalBySamAccountName)} ... leaving");
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Tries each domain in list order and skips those with a failed status or a blacklist flag.
    /// The first domain where FindByIdentity returns a user wins, and that user is cached, indexed
    /// by name and returned. Errors within one domain are logged, and the next domain is tried. If
    /// no domain yields a user, AdException with ObjectNotFound is thrown. Errors from GetDomains
    /// itself propagate.
    /// </summary>
    private UserPrincipalModel GetUserPrincipal(
      IdentityType identityType,
      string identityValue,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.GetUserPrincipal)} ... entering");

      UserPrincipalModel result = null;

      try
      {
        var allDomains = this.GetDomains(multiTenancyConfig);

        if (allDomains == null)
        {
          throw new AdException(
            AdException.ErrorCodes.ObjectNotFound,
            new List<string>
            {
              identityValue
            });
        }

        foreach (var domainModel in allDomains)
        {
          if (!domainModel.StatusOk)
          {
            logger.Info($"Domain '{domainModel.Name}' Status False.");
            continue;
          }

          if (domainModel.IsBlackListed)
          {
            logger.Info($"Domain '{domainModel.Name}' is blacklisted.");
            continue;
          }

          logger.Info($"Domain: name={domainModel.Name}, path={domainModel.Path}");

          try
          {
            // Negotiate with SSL, and no container, so the search starts at the domain root. The
            // context is created before impersonation starts, and only the search itself runs
            // impersonated.
            using (var context = new PrincipalContext(
                     ContextType.Domain,
                     domainModel.Name,
                     null,
                     ContextOptions.Negotiate | ContextOptions.SecureSocketLayer))
            {
              logger.Info($"Search for '{identityValue}' as type {identityType} in domain '{domainModel.Name}'.");

              WindowsImpersonationContext winImpContext = null;
              UserPrincipal userPrincipal = null;

              try
              {
                winImpContext =
                  UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

                userPrincipal = UserPrincipal.FindByIdentity(context, identityType, identityValue);

                if (userPrincipal == null)
                {
                  logger.Info($"User '{identityValue}' in domain '{domainModel.Name}' is null.");
                  // The continue still runs the finally, which reverts impersonation, and disposes
                  // the context before the next domain is tried.
                  continue;
                }

                var userPrincipalContainer = userPrincipal.ToDataModel();

                userPrincipalContainer.LogonName = this.GetDownLevelLogonNameFromSid(userPrincipalContainer.SecurityIdentifier) ?? userPrincipal.UserPrincipalName;

                // The user is cached before the dictionaries are updated, so every dictionary
                // entry points to a SID that has cached data at the moment it is added.
                this.cache.Set(userPrincipalContainer.SecurityIdentifier, userPrincipalContainer);

                this.UpdateDictionaries(userPrincipalContainer);

                result = userPrincipalContainer.ToDomainModel();

                logger.Info($"UserPrincipalModel: {LogHelper.ToJson(result)}");
              }
              catch (Exception exception)
              {
                logger.ErrorException(string.Empty, exception);
              }
              finally
              {
                // The principal is disposed after its data has been copied into the data model,
                // and identity is reverted even when conversion fails.
                userPrincipal?.Dispose();

                UserImpersonation.UnImpersonate(winImpContext);
              }

              // A non-null result means this domain produced the user. Any later domains are not
              // searched.
              if (result != null)
              {
                return result;
              }
            }
          }
          catch (Exception exception)
          {
            logger.ErrorException(string.Empty, exception);
          }
        }

        throw new AdException(
          AdException.ErrorCodes.ObjectNotFound,
          new List<string>
          {
            identityValue
          });
      }
      finally
      {
        logger.Trace($"{nameof(this.GetUserPrincipal)} ... leaving");
      }
    }

    /// <summary>
    /// Adds name-to-SID mappings for non-blank names. TryAdd keeps an existing entry, so a name
    /// that already maps to another SID keeps its old mapping until that user is evicted or the
    /// cache is reset.
    /// </summary>
    private void UpdateDictionaries(UserPrincipalDataModel userPrincipalModel)
    {
      try
      {
        if (!string.IsNullOrWhiteSpace(userPrincipalModel.UserPrincipalName))
        {
          this.userPrincipalNameDictionary.TryAdd(
            userPrincipalModel.UserPrincipalName,
            userPrincipalModel.SecurityIdentifier);
        }

        if (!string.IsNullOrWhiteSpace(userPrincipalModel.SamAccountName))
        {
          this.samAccountNameDictionary.TryAdd(
            userPrincipalModel.SamAccountName,
            userPrincipalModel.SecurityIdentifier);
        }
      }
      catch (Exception exception)
      {
        logger.WarnException(string.Empty, exception);
      }
    }

    private string GetDownLevelLogonNameFromSid(string userSid)
    {
      logger.Trace($"{nameof(this.GetDownLevelLogonNameFromSid)} ... entering");

      if (string.IsNullOrEmpty(userSid))
      {
        throw new ArgumentNullException(nameof(userSid));
      }

      // according to http://support.microsoft.com/kb/243330/en-us
      // .Net doesn't support localized operating systems and the solution is to use LookupAccountSid function from the advapi32.dll library
      // https://docs.microsoft.com/en-us/windows/desktop/api/Winbase/nf-winbase-lookupaccountsida

      // another point here is the format of SID that, for example, looks like this S-1-5-21-x-y-z-rid
      // and we need it converted into binary format represented by byte array

      try
      {
        // Any failure here, such as an unmapped identity, is logged and falls through to the
        // native lookup below.
        return new SecurityIdentifier(userSid).Translate(typeof(NTAccount)).ToString();
      }
      catch (Exception exception)
      {
        logger.ErrorException(string.Empty, exception);
      }

      try
      {
        var sid = new SecurityIdentifier(userSid);

        // LookupAccountSid takes the SID in binary form, so the string SID is serialized into a
        // byte array of exactly BinaryLength bytes.
        var sidBytes = new byte[sid.BinaryLength];

        sid.GetBinaryForm(sidBytes, 0);

        var userNameBuilder = new StringBuilder();
        // A new StringBuilder has a default capacity of 16. The first call therefore succeeds only
        // for names that fit, and longer names fail with the insufficient-buffer error.
        uint userNameLen = (uint)userNameBuilder.Capacity;

        var domainNameBuilder = new StringBuilder();
        uint domainNameLen = (uint)domainNameBuilder.Capacity;

        SID_NAME_USE snu;

        // Zero marks success. A first-call error other than insufficient buffer skips the retry
        // and leads to the null return.
        int lastError = 0;
        if (!Advapi32.LookupAccountSid(null, sidBytes, userNameBuilder, ref userNameLen, domainNameBuilder, ref domainNameLen, out snu))
        {
          lastError = Marshal.GetLastWin32Error();
          if (lastError == errorInsufficientBuffer)
          {
            // On the insufficient-buffer error, the native call has written the required lengths
            // into userNameLen and domainNameLen. For example, a 20-character user name reports
            // its required length, the builder grows to that size, and the second call fills it.
            userNameBuilder.EnsureCapacity((int)userNameLen);
            domainNameBuilder.EnsureCapacity((int)domainNameLen);

            lastError = 0;
            if (!Advapi32.LookupAccountSid(null, sidBytes, userNameBuilder, ref userNameLen, domainNameBuilder, ref domainNameLen, out snu))
            {
              lastError = Marshal.GetLastWin32Error();
            }
          }
        }

        if (lastError == 0)
        {
          // Built as domain, backslash, user name, the same shape as the NTAccount form from
          // Translate.
          string username = $"{domainNameBuilder}\\{userNameBuilder}";
          logger.Info($"Found account {snu} : {username}");
          return username;
        }
        else
        {
          logger.Error($"Error : {lastError}");
          // Null lets GetUserPrincipal fall back to the user principal name for LogonName.
          return null;
        }
      }
      catch (Exception exception)
      {
        logger.ErrorException(string.Empty, exception);

        // Rethrown so that GetUserPrincipal's per-domain catch logs it and moves to the next
        // domain.
        throw;
      }
      finally
      {
        logger.Trace($"{nameof(this.GetDownLevelLogonNameFromSid)} ... leaving");
      }
    }

    /// <summary>
    ///   Gets all domains in the active directory.
    /// </summary>
    /// <returns>All domains.</returns>
    public IEnumerable<DomainModel> GetDomains(MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.GetDomains)} ... entering");

      try
      {
        // The cache check and any discovery all run inside the AdUtilsFlagsManager scope, which
        // ends when the method returns.
        using (new AdUtilsFlagsManager())
        {
          // The whole list, including failed and blacklisted domains, is one cache entry. When it
          // expires, the next call rediscovers everything, and GetUserPrincipal filters by status.
          var cachedResult = this.cache.Get<IEnumerable<DomainDataModel>>("domains");

          if (cachedResult != null)
          {
            logger.Trace("Returning cached item.");

            return cachedResult.ToDomainModels();
          }

          cachedResult = this.cache.Get<IEnumerable<DomainDataModel>>("domains");

          if (cachedResult != null)
          {
            logger.Trace("Returning cached item.");

            return cachedResult.ToDomainModels();
          }

          // The cached list does not depend on multiTenancyConfig. Whichever config fills it on a
          // miss is reused by later callers until expiry or ResetCache.
          var domainModels = this.GetDomainDataModels(multiTenancyConfig);

          this.cache.Set("domains", domainModels);

          return domainModels.ToDomainModels();
        }
      }
      finally
      {
        logger.Trace($"{nameof(this.GetDomains)} ... leaving");
      }
    }

    /// <summary>
    /// Builds the domain list. A non-empty registry list is used as given, with each entry resolved
    /// under the current identity. Otherwise the current forest's domains, their children and their
    /// trusts are walked, with the registry blacklist applied. The forest is disposed on every
    /// exit.
    /// </summary>
    private List<DomainDataModel> GetDomainDataModels(MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.GetDomainDataModels)} ... entering");

      Forest forest = null;

      try
      {
        var result = GetDomainModelListFromRegistry(domainNamesRegKeyPropName);

        if (result.Count > 0)
        {
          foreach (var model in result)
          {
            // No session handle is passed, so path and SID resolution run without impersonation. A
            // failure only marks that model as not OK.
            ProcessDomainModel(model);
          }

          return result;
        }

        result = new List<DomainDataModel>();

        var domainNamesBlackList = GetDomainModelListFromRegistry(domainNamesBlackListRegKeyPropName);

        // A forest context with no name refers to the forest of the current security context.
        using (forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest)))
        {
          // Trusts are followed for the local forest only. Forests reached through a trust are
          // walked with trust checking off, so the walk stops after one hop.
          this.AddDomainModelsRecursive(
            result,
            forest.Domains,
            domainNamesBlackList,
            true,
            multiTenancyConfig);

          try
          {
            // Forest-level trusts are handled after the domain walk. Domains already added are
            // skipped by AddDomainModelForDomain.
            var trustRelations = forest.GetAllTrustRelationships();

            this.AddDomainsForTrustRelationships(trustRelations, domainNamesBlackList, result, multiTenancyConfig);
          }
          catch (Exception exception)
          {
            logger.Warn($"Couldn't examine trust relationships of forest '{forest.Name}'.");
            logger.WarnException(string.Empty, exception);
          }
        }

        return result;
      }
      finally
      {
        forest?.Dispose();

        logger.Trace($"{nameof(this.GetDomainDataModels)} ... leaving");
      }
    }

    /// <summary>
    /// Depth-first walk over a domain collection. For each domain it adds a model, follows that
    /// domain's trusts if asked, and recurses into its child domains. A domain already in the
    /// result makes AddDomainModelForDomain return null, so its trusts and children are not
    /// revisited. A blacklisted domain is added with its flags, but its trusts and children are
    /// skipped.
    /// </summary>
    private void AddDomainModelsRecursive(
      List<DomainDataModel> resultDomains,
      IEnumerable domainCollection,
      List<DomainDataModel> domainBlackList,
      bool checkForTrustRelationships,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.AddDomainModelsRecursive)} ... entering");

      foreach (Domain domain in domainCollection)
      {
        var domainModel = AddDomainModelForDomain(
          resultDomains,
          domain.Name,
          domainBlackList,
          multiTenancyConfig.SessionHandle);

        if (domainModel == null)
        {
          continue;
        }

        // Same Contains test against the blacklist as in AddDomainModelForDomain, so a model
        // flagged there stops the walk here.
        if (domainBlackList.Contains(domainModel))
        {
          logger.Info($"Domain '{domainModel.Name}' is in blacklist. (2)");
          continue;
        }

        if (checkForTrustRelationships)
        {
          logger.Info($"Get all trust relationships of domain '{domainModel.Name}'.");
          try
          {
            var trustRelations = domain.GetAllTrustRelationships();

            this.AddDomainsForTrustRelationships(trustRelations, domainBlackList, resultDomains, multiTenancyConfig);
          }
          catch (Exception exception)
          {
            logger.Info($"Couldn't examine trust relationships of domain '{domainModel.Name}'.");
            logger.WarnException(string.Empty, exception);
          }
        }

        try
        {
          // An error while reading or walking child domains is logged, and the loop continues with
          // the next sibling domain.
          if (domain.Children != null)
          {
            this.AddDomainModelsRecursive(resultDomains, domain.Children, domainBlackList, checkForTrustRelationships, multiTenancyConfig);
          }
        }
        catch (Exception exception)
        {
          logger.WarnException(string.Empty, exception);
        }
      }

      logger.Trace($"{nameof(this.AddDomainModelsRecursive)} ... leaving");
    }

    /// <summary>
    /// Handles each trust in turn. A forest trust walks the target forest's domains without
    /// following its trusts, and an external trust adds just the target domain. Inbound-only trusts
    /// are skipped unless configuration says to ignore trust direction. An error on one trust is
    /// logged and does not stop the remaining trusts.
    /// </summary>
    private void AddDomainsForTrustRelationships(
      TrustRelationshipInformationCollection trustRelations,
      List<DomainDataModel> domainBlackList,
      List<DomainDataModel> resultDomains,
      MultiTenancyConfigModel multiTenancyConfig)
    {
      logger.Trace($"{nameof(this.AddDomainsForTrustRelationships)} ... entering");

      // https://msdn.microsoft.com/en-us/library/system.directoryservices.activedirectory.trusttype.aspx
      foreach (TrustRelationshipInformation trust in trustRelations)
      {
        // Forest targets are matched against blacklist names case-insensitively, before any
        // directory access for that forest.
        if (trust.TrustType == TrustType.Forest && domainBlackList.Where(d=>d.Name.Equals(trust.TargetName, StringComparison.OrdinalIgnoreCase)).ToList().Count>0)
        {
          logger.Info("Skipping Blacklisted Forest : "+trust.TargetName);
          continue;
        }

        try
        {
          logger.Info(
            $"Process trust relationship with source name '{trust.SourceName}', target name '{trust.TargetName}', trust direction '{trust.TrustDirection}' and trust type '{trust.TrustType}'.");

          // Reads a static configuration flag. When it is false, Inbound trusts are skipped, while
          // Outbound and Bidirectional trusts proceed.
          if (!Cyrarix.Common.Services.ConfigurationService.StaticMainConfiguration.ImpersonationConfig.IgnoreTrustDirection)
          {
            if (trust.TrustDirection == TrustDirection.Inbound)
            {
              logger.Info("Skip trust relationship, because it is an inbound direction.");
              continue;
            }
          }

          if (trust.TrustType == TrustType.Forest)
          {
            logger.Info($"Get forest '{trust.TargetName}'.");

            // The trusted forest is opened by the trust's target name and disposed once its
            // domains have been added.
            using (var forestFromTrust = Forest.GetForest(
                     new DirectoryContext(
                       DirectoryContextType.Forest,
                       trust.TargetName)))
            {
              this.AddDomainModelsRecursive(
                resultDomains,
                forestFromTrust.Domains,
                domainBlackList,
                false,
                multiTenancyConfig);
            }
          }
          else if (trust.TrustType == TrustType.External)
          {
            // In multi-tenancy mode, an external domain is kept only if its domain SID matches the
            // configured account domain SID. If the SID cannot be read, GetDomainSid returns null
            // and the trust is skipped.
            if (multiTenancyConfig.IsMultiTenancy)
            {
              // https://docs.microsoft.com/en-us/previous-versions/windows/desktop/ad/constructing-the-canonical-form-of-an-sid#determining-whether-a-sid-belongs-to-an-account-domain
              // 1. Retrieve the trusting domain's SID.
              // 2. Retrieve the account domain's SID.
              // 3. Compare the two domain SIDs. Because the account domain SID appears at the beginning of an account SID, you can test whether an object is in the account domain by comparing only as many subauthority values as are present in the domain SID.
              // Result: If the domain of the trust itself is a remote domain or a remote Windows' workgroup account domain, and its SID equals "S-1-5-21-x-y-z", it means the trust is to a remote domain and truster trusts the account domain of that domain. Since, as discussed above, we consider all non-Windows SIDs to belong to the account domain, third partytruster also trusts the account’s domain.

              // equals: S-1-5-21-x-y-z
              var domainSid = GetDomainSid(trust.TargetName, multiTenancyConfig.SessionHandle);

              if (domainSid == null)
              {
                continue;
              }

              if (!domainSid.EqualsToLower(multiTenancyConfig.AccountDomainSid))
              {
                continue;
              }
            }

            // The returned model is not needed here. The domain is added to the result unless it
            // is already present.
            AddDomainModelForDomain(
              resultDomains,
              trust.TargetName,
              domainBlackList,
              multiTenancyConfig.SessionHandle);
          }
          else
          {
            logger.Info($"This type of trust relationship is not implemented.");
          }
        }
        catch (Exception exception)
        {
          logger.ErrorException(string.Empty, exception);
        }
      }

      logger.Trace($"{nameof(this.AddDomainsForTrustRelationships)} ... leaving");
    }

    /// <summary>
    /// Creates a model for the name and returns null if one with the same name is already listed.
    /// Blacklisted names are flagged without contacting the directory. Others are resolved under
    /// the session handle, and their status is marked on failure. Every new model is added, failed
    /// ones included.
    /// </summary>
    private DomainDataModel AddDomainModelForDomain(
      ICollection<DomainDataModel> resultDomains,
      string domainName,
      ICollection<DomainDataModel> domainBlackList,
      IntPtr sessionHandle)
    {
      logger.Trace($"{nameof(this.AddDomainModelForDomain)} ... entering");

      try
      {
        var domainModel = new DomainDataModel();

        domainModel.Name = domainName;

        if (resultDomains.Contains(domainModel))
        {
          // domain was added to domain list by trust relationship proccessing
          return null;
        }

        if (domainBlackList.Contains(domainModel))
        {
          logger.Info($"Domain '{domainModel.Name}' is in blacklist. (1)");

          domainModel.StatusOk = false;
          domainModel.IsBlackListed = true;
          domainModel.StatusMessage = "Domain is in blacklist.";
        }
        else
        {
          ProcessDomainModel(domainModel, sessionHandle);
        }

        resultDomains.Add(domainModel);

        return domainModel;
      }
      finally
      {
        logger.Trace($"{nameof(this.AddDomainModelForDomain)} ... leaving");
      }
    }

    /// <summary>
    /// Reads a multi-string value under HKEY_LOCAL_MACHINE over WMI with default credentials.
    /// Entries are trimmed, blank ones are skipped, and an absent or empty value gives an empty
    /// list. Connection or read errors are not caught here and propagate to the caller.
    /// </summary>
    private static List<DomainDataModel> GetDomainModelListFromRegistry(string regKeyPropName)
    {
      logger.Trace($"{nameof(GetDomainModelListFromRegistry)} ... entering");

      var result = new List<DomainDataModel>();

      try
      {
        using (var reg = new WmiRegistry())
        {
          reg.Connect(new WmiCredentials());

          // The empty-array default applies when the value is absent, and the check below handles
          // both that case and a null result.
          var sArray = reg.GetMultiStringValue(
            RegistryHive.LocalMachine,
            "SOFTWARE\\DalroTo\\CCS",
            regKeyPropName,
            Array.Empty<string>());

          if (sArray == null || sArray.Length == 0)
          {
            return result;
          }

          foreach (var sValue in sArray)
          {
            if (string.IsNullOrEmpty(sValue))
            {
              logger.Warn("Domain name is null or empty.");
              continue;
            }

            var s = sValue.Trim();
            if (string.IsNullOrEmpty(s))
            {
              logger.Warn("Domain name is null or empty.");
              continue;
            }

            var domainModel = new DomainDataModel();

            domainModel.Name = s;
            result.Add(domainModel);
          }
        }

        return result;
      }
      finally
      {
        logger.Trace($"{nameof(GetDomainModelListFromRegistry)} ... leaving");
      }
    }

    /// <summary>
    /// Returns the ADSI path of the domain's root entry, disposing the entry after Path is read.
    /// </summary>
    private static string GetDomainPath(Domain domain)
    {
      logger.Trace($"{nameof(GetDomainPath)} ... entering");

      if (domain == null)
      {
        throw new ArgumentNullException(nameof(domain));
      }

      DirectoryEntry rootEntry = null;

      try
      {
        logger.Info($"Get directory entry for domain '{domain.Name}'.");

        rootEntry = domain.GetDirectoryEntry();

        var path = rootEntry.Path;

        logger.Info($"The domain '{domain.Name}' has the following path '{path}'.");

        return path;
      }
      finally
      {
        rootEntry?.Dispose();

        logger.Trace($"{nameof(GetDomainPath)} ... leaving");
      }
    }

    /// <summary>
    /// Fills in the model's Path and SecurityIdentifier by binding to the domain by name. On any
    /// exception it sets StatusOk to false and records the message, and it does not rethrow.
    /// Impersonation happens only when a non-zero session handle is given.
    /// </summary>
    private static void ProcessDomainModel(DomainDataModel domainModel, IntPtr sessionHandle = default(IntPtr))
    {
      logger.Trace($"{nameof(ProcessDomainModel)} ... entering");

      WindowsImpersonationContext winImpContext = null;

      try
      {
        if (sessionHandle != IntPtr.Zero)
        {
          winImpContext =
            UserImpersonation.ImpersonateAsLogedOnUser(sessionHandle);
        }

        using (var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainModel.Name)))
        {
          domainModel.Path = GetDomainPath(domain);
          // GetDomainSid receives no handle, so it does not impersonate again and runs under
          // whatever identity this thread already has.
          domainModel.SecurityIdentifier = GetDomainSid(domain.Name);
        }
      }
      catch (Exception exception)
      {
        logger.ErrorException(string.Empty, exception, domainModel, sessionHandle);

        domainModel.StatusOk = false;
        domainModel.StatusMessage = exception.Message;
      }
      finally
      {
        if (sessionHandle != IntPtr.Zero)
        {
          UserImpersonation.UnImpersonate(winImpContext);
        }

        logger.Trace($"{nameof(ProcessDomainModel)} ... leaving");
      }
    }

    /// <summary>
    /// Returns the domain root object's objectSid as a string, or null on any error, after logging
    /// it. It impersonates only for a non-zero handle and always reverts in the finally.
    /// </summary>
    private static string GetDomainSid(string domainName, IntPtr sessionHandle = default(IntPtr))
    {
      WindowsImpersonationContext winImpContext = null;

      try
      {
        if (sessionHandle != IntPtr.Zero)
        {
          winImpContext =
            UserImpersonation.ImpersonateAsLogedOnUser(sessionHandle);
        }

        using (var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)))
        {
          using (var domainDe = domain.GetDirectoryEntry())
          {
            return DirectoryEntryExtension.GetPropertyValueAsSid(domainDe, "objectSid");
          }
        }
      }
      catch (Exception exception)
      {
        logger.ErrorException(string.Empty, exception);
        return null;
      }
      finally
      {
        if (sessionHandle != IntPtr.Zero)
        {
          UserImpersonation.UnImpersonate(winImpContext);
        }
      }
    }

    #endregion
  }
}
