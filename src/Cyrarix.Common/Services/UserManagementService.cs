/*
 * Manages the user records that mirror Active Directory accounts in a directory store reached
 * through the repository. It imports users from AD groups, OUs or SID lists, checks licenses,
 * lists stored users in filtered pages, updates, disables, marks and deletes them, and browses and
 * searches AD for import candidates. Stored users are read and written as DirectoryEntry objects
 * through repository.UserStore. Live AD data comes from activeDirectoryStore or from direct
 * DirectorySearcher queries, which run while impersonating the caller's session handle; the
 * impersonation is reverted in finally blocks. Long searches run on a separate thread that is
 * polled every 500 ms and aborted when the HTTP client disconnects. Many changes then start a
 * Cclucs sync without waiting for it.
 */
using Cyrarix.Common.Enums.ManagedGroups;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Helpers.Native;
using Cyrarix.Common.Helpers.DalroToConfiguration;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Management.GroupTemplate;
using Cyrarix.Common.Management.User;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Models.GroupTemplateManagement;
using Cyrarix.Common.Models.UserManagement;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Repository.Extensions;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Cyrarix.Common.Services.Models.Extensions;
using Cyrarix.Common.Services.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
namespace Cyrarix.Common.Services
{
	/// <summary>
	/// Business layer for user management.
	/// </summary>
	public class UserManagementService : IUserManagementService
	{
		/// <summary>
		/// The maximum amount of users a search should return.
		/// </summary>
		public const int MaxAduserCount = 1500;

		#region Fields

		/// <summary>
		/// The maximum amount of users a single search should return.
		/// </summary>
		private const int maxAduserSingleSearchCount = 1500;

		/// <summary>
		/// A string that identifies the offset search token.
		/// </summary>
		private const string offsetSearchString = "offset:";

		/// <summary>
		/// A string that identifies unc path names.
		/// </summary>
		private const string extendedLengthPathUncPattern = @"\\?\UNC\";

		/// <summary>
		/// The Win32 error code for an insufficient buffer.
		/// </summary>
		private const int errorInsufficientBuffer = 122;

		/// <summary>
		/// The logger used for this class.
		/// </summary>
		private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

		/// <summary>
		/// Gives Active Directory principal lookups by SID or name, group membership and the domain
		/// list; some methods instead query AD directly with DirectoryEntry and DirectorySearcher.
		/// </summary>
		private readonly IActiveDirectoryStore activeDirectoryStore;
		/// <summary>
		/// Counts free licenses and checks whether enough licenses are available before users are
		/// enabled or imported; it also supplies the license type string that is copied into
		/// settings and server models.
		/// </summary>
		private readonly ILicenseManager licenseManager;
		/// <summary>
		/// Backing store for imported users (UserStore), for mobile print server data and for the
		/// Cclucs sync; AddUser creates its entries under UsersPath.
		/// </summary>
		private readonly IRepository repository;

		/// <summary>
		/// Temporary dictionary for applying group template, so it doesn't need to create the same relations twice.
		/// </summary>
		private readonly Dictionary<int, KeyValuePair<GroupTemplateModel, List<string>>> userGroupImportDict;

		#endregion

		#region Con-/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="UserManagementService" /> class.
		/// </summary>
		/// <param name="repository">The storage backend for this instance.</param>
		/// <param name="activeDirectoryStore">The active directory store.</param>
		/// <param name="licenseManager">The license manager.</param>
		public UserManagementService(IRepository repository, IActiveDirectoryStore activeDirectoryStore, ILicenseManager licenseManager)
		{
			this.repository = repository;
			this.licenseManager = licenseManager;
			this.activeDirectoryStore = activeDirectoryStore;

			// Shared by all imports on this instance: ImportUsers clears it at the start of each
			// batch, and ApplyGroupTemplateUserRelations clears it again once the staged relations
			// have been processed.
			userGroupImportDict = new Dictionary<int, KeyValuePair<GroupTemplateModel, List<string>>>();
		}

		#endregion

		#region Interface Implementation

		/// <summary>
		/// Adds a new user to technology.
		/// </summary>
		/// <param name="user">The user's entity to add.</param>
		public void AddUser(UserDomainModel user)
		{
			logger.Trace("AddUser ... entering");
			try
			{
				// The new entry is created as a child of the users container named by
				// repository.UsersPath; both entries are disposed when the using blocks end.
				using (var domainDirectoryEntry = new DirectoryEntry(repository.UsersPath))
				{
					// The relative name is CN= followed by a fresh GUID, so it never collides with
					// existing entries; the user is found later by the SID attribute, not by this
					// name.
					var entryName = String.Format("CN={0}", Guid.NewGuid());
					using (var user4AddInfoDbDirectoryEntry = domainDirectoryEntry.Children.Add(entryName, ActiveDirectoryUserProperties.ObjectClass))
					{
						// These calls only stage values; nothing reaches the store until
						// CommitChanges. The ping-pong and cluster-comm flags always start as
						// false, whatever the model holds.
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.SecurityIdentifier, user.SecurityIdentifier);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToMobilePrintServerEnabled, user.EnabledMobilePrint);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToPingPongEnabled, false);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToClusterCommEnabled, false);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DisplayName, user.DisplayName);
						// The store keeps a disabled flag, so the model's AD state is inverted:
						// EnabledActiveDirectory = true writes DisabledFlag = false.
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DisabledFlag, !user.EnabledActiveDirectory);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.LogonName, user.LogonName);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.EmailAddress, user.EmailAddress);
						// Set on every new entry so that it can be created without a password.
						user4AddInfoDbDirectoryEntry.SetSingleValue("ms-DS-UserPasswordNotRequired", true);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.IsMarkedForDeletion, user.IsMarkedForDeletion);
						user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroTo, user.EnabledDalroTo);
						// The enable timestamp (UTC) is written only when the user starts enabled;
						// a user imported as disabled gets no timestamp here.
						if (user.EnabledDalroTo)
						{
							user4AddInfoDbDirectoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToTime, DateTime.UtcNow);
						}

						// One commit creates the entry with all staged values. A directory error
						// is thrown out of AddUser, and the finally block only writes the trace.
						user4AddInfoDbDirectoryEntry.CommitChanges();
					}
				}
			}
			finally
			{
				logger.Trace("AddUser ... leaving");
			}
		}

		/// <summary>
		/// Imports all users in the specified group.
		/// </summary>
		/// <param name="groupPath">The path of the group.</param>
		/// <param name="httpResponseBase">The HTTP response instance.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of CcsUserOperationResult elements, which contain the import status of all users in the group.</returns>
		public ImportGroupResult ImportGroup(string groupPath, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			#region check

			logger.Trace("ImportGroup...");

			var importGroupResult = new ImportGroupResult();

			// The group result is keyed by the group path and sums up the per-user results
			// gathered below.
			var groupOperationResult = new CcsUserOperationResult(groupPath);
			logger.Info("Get a list of user principal names...");
			// The member SIDs are copied into a list so that entries can be removed in place while
			// already-imported users are filtered out.
			var userSids = activeDirectoryStore.GetUserSidByGroupPath(groupPath, multiTenancyConfig).ToList();
			logger.InfoFormat("Found {0} user(s).", userSids.Count);

			logger.Info("Check whether users are already imported.");
			// The loop runs backwards so that RemoveAt(i) does not shift entries still to be
			// visited: with 3 SIDs, removing index 2 leaves indices 0 and 1 where they were.
			for (var i = userSids.Count - 1; i >= 0; i--)
			{
				// When the browser has disconnected, the method stops before any user is written.
				// The failed count is the list size at that moment, so users already dropped as
				// imported are not counted.
				if (httpResponseBase != null && !httpResponseBase.IsClientConnected)
				{
					logger.Info("ImportGroup was canceled by user.");

					groupOperationResult.Success = false;
					groupOperationResult.ErrorMessage = "Import was canceled by user.";

					importGroupResult.CcsGroupOperationResult = groupOperationResult;
					importGroupResult.SuccessfullyImportedUserCount = 0;
					importGroupResult.FailedImportedUserCount = userSids.Count;

					return importGroupResult;
				}
				// This existence check matches by SID only, so a user who is marked for deletion
				// still counts as imported and is skipped.
				if (CheckIfUserExists(userSids[i]))
				{
					logger.InfoFormat("User '{0}' is already imported.", userSids[i]);
					userSids.RemoveAt(i);
				}
			}
			logger.InfoFormat("Still {0} user(s) to import.", userSids.Count);
			#endregion

			#region licences

			var freeLicenseCountIsNotLimited = false;
			// The out flag reports an unlimited license. Only when it is false is the free count
			// compared with the users still to import: with 10 free licenses and 12 new users,
			// NotEnoughLicenses is thrown before any import.
			var freeLicenceCount = licenseManager.GetFreeLicenseCount(out freeLicenseCountIsNotLimited);
			if (!freeLicenseCountIsNotLimited && freeLicenceCount < userSids.Count)
			{
				throw new LicenseException(LicenseException.ErrorCodes.NotEnoughLicenses);
			}
			#endregion

			#region userschecks
			var importErrorCount = 0;
			var importedUserCount = 0;

			if (userSids.Count != 0)
			{
				var pCcsUserOperationResultList = new List<string[]>();

				// More than 100 SIDs are split into batches. A batch is flushed only after the
				// element that makes it 101 has been added, so 250 SIDs give batches of 101, 101
				// and 48.
				if (userSids.Count > 100)
				{
					var tmpUsers = new List<string>();
					var count = 0;
					var index = 1;

					while (count < userSids.Count)
					{
						if (tmpUsers.Count < 100)
						{
							tmpUsers.Add(userSids[count]);
						}
						else
						{
							tmpUsers.Add(userSids[count]);
							var tmp = tmpUsers.ToArray();
							pCcsUserOperationResultList.Add(tmp);
							tmpUsers.Clear();
							index = 1;
						}

						count++;
						index++;
					}
					// Flushes the final partial batch; it is empty, and skipped, when the total is
					// an exact multiple of the batch size.
					if (tmpUsers.Count > 0)
					{
						pCcsUserOperationResultList.Add(tmpUsers.ToArray());
					}
				}
				else
				{
					pCcsUserOperationResultList.Add(userSids.ToArray());
				}

				var ccsUserOperationResultList = new List<CcsUserOperationResult>();

				// Batches are imported in order. A disconnect between batches throws instead of
				// returning, so the results of batches already finished are not returned.
				foreach (var t in pCcsUserOperationResultList)
				{
					if (httpResponseBase != null && !httpResponseBase.IsClientConnected)
					{
						logger.Info("ImportGroup was canceled by user.");

						throw new Exception("Canceled by User");
					}
					var importData = ImportUsers(t, httpResponseBase);
					ccsUserOperationResultList.AddRange(importData);
				}

				// Counts successes and failures; any user whose group template failed also marks
				// the group result with ApplyGroupTemplateFailed.
				foreach (var ccsUserOperationResult in ccsUserOperationResultList)
				{
					if (!ccsUserOperationResult.Success)
					{
						importErrorCount++;
					}
					else
					{
						importedUserCount++;
					}

					if (ccsUserOperationResult.ApplyGroupTemplateFailed)
					{
						groupOperationResult.ApplyGroupTemplateFailed = true;
					}
				}
			}
			else
			{
				groupOperationResult.Success = true;
			}

			// A single failed user makes the whole group unsuccessful with the
			// ERROR_GROUP_INCOMPLETE key; both counts are reported either way.
			if (importErrorCount > 0)
			{
				groupOperationResult.ErrorMessage = "ERROR_GROUP_INCOMPLETE";
				groupOperationResult.Success = false;
			}
			else
			{
				groupOperationResult.Success = true;
			}

			importGroupResult.CcsGroupOperationResult = groupOperationResult;
			importGroupResult.SuccessfullyImportedUserCount = importedUserCount;
			importGroupResult.FailedImportedUserCount = importErrorCount;
			return importGroupResult;
			#endregion
		}

		/// <summary>
		/// Imports all users in the specified group.
		/// </summary>
		/// <param name="groupPath">The path of the group.</param>
		/// <param name="addDisabled">A value indicating whether user should be enabled or disabled.</param>
		/// <param name="httpResponseBase">The HTTP response instance.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of CcsUserOperationResult elements, which contain the import status of all users in the group.</returns>
		public ImportGroupResult ImportGroupTp(string groupPath, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("ImportGroup...");

			#region checks
			// Import only users / groups that don't already exist in technology.
			var userSids = activeDirectoryStore.GetUserSidByGroupPathRecursive(groupPath, multiTenancyConfig).ToList();
			logger.InfoFormat("Found {0} user(s).", userSids.Count);

			logger.Info("Check whether users are already imported.");
			// Same backwards removal of already-imported SIDs as in ImportGroup, but without a
			// disconnect check and without a license check at this level.
			for (var i = userSids.Count - 1; i >= 0; i--)
			{
				if (CheckIfUserExists(userSids[i]))
				{
					logger.InfoFormat("User '{0}' is already imported.", userSids[i]);
					userSids.RemoveAt(i);
				}
			}
			logger.InfoFormat("Still {0} user(s) to import.", userSids.Count);
			#endregion

			// ThreadedImport receives the addDisabled flag, the tenancy config and the license
			// manager, and turns every SID into one operation result.
			var importUserResults = ImportUsersTp(userSids.ToArray(), addDisabled, httpResponseBase, multiTenancyConfig);

			var groupOperationResult = new CcsUserOperationResult(groupPath);
			var importGroupResult = new ImportGroupResult();
			var importErrorCount = 0;
			var importedUserCount = 0;
			foreach (var ccsUserOperationResult in importUserResults)
			{
				if (!ccsUserOperationResult.Success)
				{
					importErrorCount++;
				}
				else
				{
					importedUserCount++;
				}
			}

			// A single failed user marks the group incomplete; the counts come only from the
			// results returned by ImportUsersTp.
			if (importErrorCount > 0)
			{
				groupOperationResult.ErrorMessage = "ERROR_GROUP_INCOMPLETE";
				groupOperationResult.Success = false;
			}
			else
			{
				groupOperationResult.Success = true;
			}

			importGroupResult.CcsGroupOperationResult = groupOperationResult;
			importGroupResult.SuccessfullyImportedUserCount = importedUserCount;
			importGroupResult.FailedImportedUserCount = importErrorCount;
			return importGroupResult;
		}

		/// <summary>
		/// Imports all users in the OU group.
		/// </summary>
		/// <param name="groupPathOu">The group path OU.</param>
		/// <param name="addDisabled">A value indicating whether user should be enabled or disabled.</param>
		/// <param name="httpResponseBase">The HTTP response.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>Import Group Result</returns>
		public ImportGroupResult ImportOuGroup(string groupPathOu, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("ImportOUGroup...");

			#region check

			logger.Info("Get a list of user principal names...");
			var users = new List<string>();
			var groups = new List<string>();
			// Collects the SIDs of users under the OU and the paths of groups found there,
			// searching subfolders; Int32.MaxValue lifts the cap that the final sort would apply.
			GetUserAndGroupList(groupPathOu, httpResponseBase, ref users, ref groups, Int32.MaxValue, multiTenancyConfig);

			WindowsImpersonationContext identity = null;
			try
			{
				// Group members are read as the caller's logged-on session; the impersonation is
				// reverted in finally even when a lookup throws.
				identity = UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);
				foreach (var group in groups)
				{
					var membersOfGroup = activeDirectoryStore.GetUserSidsByGroupPath(group);
					foreach (var userId in membersOfGroup)
					{
						// Members of the groups are merged into the OU's own users, and each SID
						// is kept only once.
						if (!users.Contains(userId))
						{
							users.Add(userId);
						}
					}
				}
			}
			finally
			{
				UserImpersonation.UnImpersonate(identity);
			}

			// The merged SID list is imported through ThreadedImport; unlike ImportGroupTp, SIDs
			// already in the store are not filtered out here first.
			var importUserResults = ImportUsersTp(users.ToArray(), addDisabled, httpResponseBase, multiTenancyConfig);

			var groupOperationResult = new CcsUserOperationResult(groupPathOu);
			var importGroupResult = new ImportGroupResult();
			var importErrorCount = 0;
			var importedUserCount = 0;
			foreach (var ccsUserOperationResult in importUserResults)
			{
				if (!ccsUserOperationResult.Success)
				{
					importErrorCount++;
				}
				else
				{
					importedUserCount++;
				}
			}

			if (importErrorCount > 0)
			{
				groupOperationResult.ErrorMessage = "ERROR_GROUP_INCOMPLETE";
				groupOperationResult.Success = false;
			}
			else
			{
				groupOperationResult.Success = true;
			}

			importGroupResult.CcsGroupOperationResult = groupOperationResult;
			importGroupResult.SuccessfullyImportedUserCount = importedUserCount;
			importGroupResult.FailedImportedUserCount = importErrorCount;
			return importGroupResult;

			#endregion
		}

		/// <summary>
		/// Imports the users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="addDisabled">if set to <c>true</c> users are added as disabled.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of operation results.</returns>
		public List<CcsUserOperationResult> ImportUsersTp(string[] userIds, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("ImportUsers...");

			// httpResponseBase is dereferenced here, so callers must pass a response; its
			// ClientDisconnectedToken lets a closed browser stop the threaded import. The results
			// are read with GetResultList after Start.
			var threadedImport = new ThreadedImport(this, licenseManager);
			threadedImport.Start(userIds, addDisabled, multiTenancyConfig, httpResponseBase.ClientDisconnectedToken);
			// The Cclucs sync is started but not awaited, so this method returns without waiting
			// for it and does not see whether it fails.
			Task.Run(() =>
			{
				return repository.CclucsStore.SyncCclucsAsync();
			});

			return threadedImport.GetResultList();
		}

		/// <summary>
		/// Imports the users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="addDisabled">if set to <c>true</c> users are added as disabled.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of operation results.</returns>
		public async Task<List<CcsUserOperationResult>> ImportUsersTpAsync(string[] userIds, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("ImportUsersTpAsync ... entering");
			var operationResults = new List<CcsUserOperationResult>();
			try
			{
				var removeList = new List<string>();

				// Each existence check runs on the thread pool and is awaited; the check matches
				// by SID only, whatever the deletion mark.
				foreach (var userId in userIds)
				{
					var checkUserExists = await Task.Run(() =>
					{
						return CheckIfUserExists(userId);
					});
					if (checkUserExists)
					{
						removeList.Add(userId);
					}
				}

				// Rebuilds the array without SIDs that are already stored, e.g. [A, B, C] with B
				// stored becomes [A, C].
				if (removeList.Count != 0)
				{
					//Remove users which was already added
					var list = new List<string>(userIds);
					foreach (var remove in removeList)
					{
						list.Remove(remove);
					}
					userIds = list.ToArray();
				}

				// Licenses are checked only when the users will be enabled; the count is the
				// number of SIDs left after filtering, and if the check throws, no user is
				// written.
				if(!addDisabled) await licenseManager.CheckForUserAsync(userIds.Length);

				foreach (var userId in userIds)
				{
					var operationResult = new CcsUserOperationResult(userId);
					// A SID that resolves to no AD principal gives a failed result, and the loop
					// goes on with the next user.
					var principal = GetUserPrincipalBySid(userId, multiTenancyConfig);
					if (principal == null)
					{
						logger.Warn(string.Format("User SID '{0}' not found in Active Directory.", userId));
						operationResult.ErrorMessage = string.Format("User SID '{0}' not found in Active Directory.", userId);
						operationResult.Success = false;
						operationResults.Add(operationResult);
						continue;
					}
					// SetLogonName prefers the UPN and falls back to DOMAIN\name from the SID.
					// When neither exists it throws, which ends the whole loop; users added before
					// stay in the store and their results are lost.
					var user = new UserDomainModel
					{
						SecurityIdentifier = principal.SecurityIdentifier,
						UserPrincipalName = principal.UserPrincipalName,
						SamAccountName = principal.SamAccountName,
						EmailAddress = principal.EmailAddress,
						DistinguishedName = principal.DistinguishedName,
						LogonName = SetLogonName(
						principal.UserPrincipalName,
						principal.SecurityIdentifier)
					};

					// A logon name containing a double quote throws UserException here. This stops
					// this user and all remaining ones, and users already added are not rolled
					// back.
					ValidateLogonName(user.LogonName);

					// The display name falls back from the AD display name to the sAMAccountName,
					// and then to the logon name.
					if (!string.IsNullOrWhiteSpace(principal.DisplayName))
					{
						user.DisplayName = principal.DisplayName;
					}
					else if (string.IsNullOrWhiteSpace(user.SamAccountName))
					{
						user.DisplayName = user.LogonName;
					}
					else
					{
						user.DisplayName = user.SamAccountName;
					}

					// Users imported as disabled keep EnabledTime unset; enabled ones record the
					// current UTC time in the model.
					if (addDisabled)
					{
						user.EnabledDalroTo = false;
					}
					else
					{
						user.EnabledTime = DateTime.UtcNow;
						user.EnabledDalroTo = true;
					}

					// The store's AD enabled state simply mirrors the principal's Enabled value.
					if (principal.Enabled)
					{
						user.EnabledActiveDirectory = true;
					}

					if (!principal.Enabled)
					{
						user.EnabledActiveDirectory = false;
					}

					// The synchronous directory write runs on the thread pool and is awaited; an
					// exception from AddUser ends the loop.
					await Task.Run(() =>
					{
						AddUser(user);
					});

					operationResult.UserPrincipalName = principal.UserPrincipalName;
					operationResult.Success = true;
					operationResults.Add(operationResult);
					logger.InfoFormat("Imported user '{0}'.", principal.DisplayName);
				}
			}

			finally
			{
				logger.Trace("ImportUsersTpAsync ... leaving");
			}
			return operationResults;
		}

		/// <summary>
		/// Validates the name of the logon.
		/// </summary>
		/// <param name="passedLogonName">The logon name.</param>
		private static void ValidateLogonName(string passedLogonName)
		{
			logger.Trace("ValidateLogonName ... entering");
			try
			{
				string logonName;

				if (!String.IsNullOrEmpty(passedLogonName) && passedLogonName.Contains('@'))
				{
					var atPos = passedLogonName.LastIndexOf('@');
					var userName = passedLogonName.Substring(0, atPos);
					var domainFqdn = passedLogonName.Substring(atPos + 1, passedLogonName.Length - atPos - 1);
					logonName = String.Format("{0}\\{1}", domainFqdn, userName);
				}
				else
				{
					logonName = passedLogonName;
				}

				// logon name must contain valid samAccountName
				if (ValidateSamAccountName(logonName))
				{
					return;
				}
				// Reached only when the pattern rejects the name, which happens when it contains a
				// double quote. A null or empty name throws ArgumentNullException inside
				// ValidateSamAccountName instead.
				logger.Error(String.Format("Unable to import user with LogonName '{0}'. LogonName contains forbidden characters.", logonName));
				throw new UserException(UserException.ErrorCodes.FailedImportForbiddenCharactersDalroto);
			}
			finally
			{
				logger.Trace("ValidateLogonName ... leaving");
			}
		}

		/// <summary>
		/// Validates the name of the sam account.
		/// </summary>
		/// <param name="samAccountName">Name of the sam account.</param>
		/// <returns>true if success, otherwise false.</returns>
		private static bool ValidateSamAccountName(String samAccountName)
		{
			// Empty input throws instead of returning false, so callers get ArgumentNullException
			// rather than the UserException used for rejected names.
			if (String.IsNullOrEmpty(samAccountName))
			{
				throw new ArgumentNullException("samAccountName");
			}

			// The first alternative accepts any non-empty string without a double quote. The
			// second accepts letters, digits, dot, hyphen or umlauts/ß, then a backslash and
			// quote-free text. corp.example\anna matches; ab"c does not.
			var regex = new Regex(@"^([^""]+)$|^([a-zA-Z0-9.\-öÖüÜäÄß]+[\\][^""]+)$");
			return regex.IsMatch(samAccountName);
		}

		/// <summary>
		/// Sets the name of the logon.
		/// </summary>
		/// <param name="userPrincipalName">Name of the user principal.</param>
		/// <param name="securityIdentifier">The security identifier.</param>
		/// <returns>The logon name.</returns>
		private static string SetLogonName(String userPrincipalName, String securityIdentifier)
		{
			logger.Trace(String.Format("{0} ... entering", "SetLogonName"));

			// A non-empty UPN is returned as it is; this path returns before the try block, so no
			// leaving trace is written.
			if (!String.IsNullOrEmpty(userPrincipalName))
			{
				return userPrincipalName;
			}

			try
			{
				// Fallback to an account lookup by SID. An empty SID throws ArgumentNullException,
				// a malformed SID string makes the SecurityIdentifier constructor throw, and a
				// failed lookup returns null, which leads to the UserException below.
				var logonName = GetDownLevelLogonNameFromSid(securityIdentifier);
				if (!String.IsNullOrEmpty(logonName))
				{
					return logonName;
				}

				logger.Error(String.Format("Unable to import user with userid '{0}'. LogonName could not be set (UPN was empty and Down-Level Logon Name could not be determined).", securityIdentifier));
				throw new UserException(UserException.ErrorCodes.FailedImportLogonnameCouldNotBeSet);
			}
			finally
			{
				logger.Trace(String.Format("{0} ... leaving", "SetLogonName"));
			}
		}

		/// <summary>
		/// Gets the name of the down level logon name from sid.
		/// </summary>
		/// <param name="securityIdentifier">The security identifier.</param>
		/// <returns>Down Level LogonName</returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		private static string GetDownLevelLogonNameFromSid(String securityIdentifier)
		{
			logger.Trace(String.Format("{0} ... entering", "GetDownLevelLogonNameFromSid"));

			if (String.IsNullOrEmpty(securityIdentifier))
			{
				throw new ArgumentNullException("securityIdentifier");
			}

			try
			{
				// Converts the string SID into the binary form that LookupAccountSid takes; the
				// array is sized to BinaryLength before GetBinaryForm fills it.
				var sidObj = new SecurityIdentifier(securityIdentifier);

				var sidBytes = new byte[sidObj.BinaryLength];
				sidObj.GetBinaryForm(sidBytes, 0);

				// Both buffers start at StringBuilder's default capacity, and the cch counters
				// pass those sizes in; when a buffer is too small, LookupAccountSid writes the
				// required size back into the counter.
				var userName = new StringBuilder();
				var cchUserName = (uint)userName.Capacity;
				var referencedDomainName = new StringBuilder();
				var cchReferencedDomainName = (uint)referencedDomainName.Capacity;
				SID_NAME_USE sidUse;

				var err = 0;

				// A null system name looks the SID up from the local machine. On the
				// insufficient-buffer error (122) the buffers are grown to the reported sizes and
				// the call is tried once more; any other error, or a failed retry, leaves err
				// non-zero.
				if (!Advapi32.LookupAccountSid(null, sidBytes, userName, ref cchUserName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
				{
					err = Marshal.GetLastWin32Error();
					if (err == errorInsufficientBuffer)
					{
						userName.EnsureCapacity((int)cchUserName);
						referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
						err = 0;

						if (!Advapi32.LookupAccountSid(null, sidBytes, userName, ref cchUserName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
						{
							err = Marshal.GetLastWin32Error();
						}
					}
				}

				if (err == 0)
				{
					return String.Format(@"{0}\{1}", referencedDomainName, userName);
				}
				return null;
			}
			finally
			{
				logger.Trace(String.Format("{0} ... leaving", "GetDownLevelLogonNameFromSid"));
			}
		}

		/// <summary>
		/// Returns all users.
		/// </summary>
		/// <returns>A list of all users.</returns>
		public IEnumerable<UserDomainModel> GetUsers()
		{
			logger.Trace("GetUsers ... entering");
			try
			{
				var queryResult = repository.UserStore.GetUsers($"(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})");
				return queryResult.Select(x => x.ToDomain());
			}
			finally
			{
				logger.Trace("GetUsers ... leaving");
			}
		}

		/// <summary>
		/// Returns all technology users (single thread).
		/// The redirect user list is copied, sorted and additional device attributes are added, after that the list is limited to the
		/// first hundred (default) users. The searchDisabled parameter only has influence of the limited pagesCount / totalCount.
		/// </summary>
		/// <param name="pageIndex">The current page (e.g. -1 = ALL).</param>
		/// <param name="itemsPerPage">The items per page.</param>
		/// <param name="userFilterModel">The user filter model.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <returns>All users.</returns>
		public PagedDataModel<UserDomainModel> GetUsers(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig, HttpResponseBase httpResponseBase = null)
		{
			logger.Trace("GetUsers ... entering");
			try
			{
				// Each page request first deletes users whose deletion mark is older than the age
				// limit and clears the AD store cache, so listing users has these side effects.
				DeleteUsersMarkedForRemoval();
				ResetCache();

				var paramsGetUsers = new ParamsGetUsers
				{
					PageIndex = pageIndex,
					ItemsPerPage = itemsPerPage,
					Filter = userFilterModel,
					MultiTenancyConfig = multiTenancyConfig,
					Domains = GetDomains(multiTenancyConfig),
				};

				// Captures the worker's exception so that it can be rethrown on this thread, with
				// its original stack trace, once the thread has finished.
				ExceptionDispatchInfo threadException = null;
				// The search runs on its own thread so this thread can keep checking the client
				// connection; ParamsGetUsers carries the inputs in and the Results out.
				var thread = new Thread(p =>
				{
					try
					{
						GetUsersThreaded(p);
					}
					catch (Exception ex)
					{
						threadException = ExceptionDispatchInfo.Capture(ex);
					}
				});
				thread.Start(paramsGetUsers);
				// Polls every 500 ms. With a null response there is no way to cancel, so the loop
				// waits until the worker ends; when the client has gone, the worker is aborted and
				// an empty page is returned.
				while (true)
				{
					logger.Info("Wait for GetUsers thread (500ms).");
					var isFinished = thread.Join(500);
					if (isFinished)
					{
						// Join returned true, so the worker will not write threadException any
						// more; reading it here sees the final value.
						threadException?.Throw();
						break;
					}

					if (httpResponseBase == null || httpResponseBase.IsClientConnected)
					{
						continue;
					}
					logger.Info("GetUsers was canceled by user. Abort thread.");

					if (thread.IsAlive)
					{
						thread.Abort();
					}

					return new PagedDataModel<UserDomainModel>();

				}

				return paramsGetUsers.Results;
			}
			finally
			{
				logger.Trace("GetUsers ... leaving");
			}
		}

		/// <summary>
		/// Set by ExamineAdPathUser to a list of all stored users and used there to drop
		/// already-imported AD objects; every call overwrites it.
		/// </summary>
		public List<UserDomainModel> getImportedUsers { get; set; }

		/// <summary>
		/// Returns all technology users (single thread).
		/// The redirect user list is copied, sorted and additional device attributes are added, after that the list is limited to the
		/// first hundred (default) users. The searchDisabled parameter only has influence of the limited pagesCount / totalCount.
		/// </summary>
		/// <param name="pageIndex">The current page (e.g. -1 = ALL).</param>
		/// <param name="itemsPerPage">The items per page.</param>
		/// <param name="userFilterModel">The user filter model.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>All users.</returns>
		public PagedDataModel<UserDomainModel> GetUsers(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("GetUsers ... entering");
			try
			{
				DeleteUsersMarkedForRemoval();
				ResetCache();

				var paramsGetUsers = new ParamsGetUsers
				{
					PageIndex = pageIndex,
					ItemsPerPage = itemsPerPage,
					Filter = userFilterModel,
					CancellationToken = CancellationToken.None,
					MultiTenancyConfig = multiTenancyConfig,
					Domains = GetDomains(multiTenancyConfig)
				};

				// Runs the same worker on the caller's thread, with no cancellation; exceptions
				// other than ThreadAbortException reach the caller directly.
				GetUsersThreaded(paramsGetUsers);

				return paramsGetUsers.Results;
			}
			finally
			{
				logger.Trace("GetUsers ... leaving");
			}
		}

		/// <summary>
		/// Returns all technology users (single thread).
		/// The redirect user list is copied, sorted and additional device attributes are added, after that the list is limited to the
		/// first hundred (default) users. The searchDisabled parameter only has influence of the limited pagesCount / totalCount.
		/// </summary>
		/// <param name="pageIndex">The current page (e.g. -1 = ALL).</param>
		/// <param name="itemsPerPage">The items per page.</param>
		/// <param name="userFilterModel">The user filter model.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>All users.</returns>
		public PagedDataModel<UserDomainModel> GetUsersAndNewEmails(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("GetUsers ... entering");
			try
			{
				DeleteUsersMarkedForRemoval();
				ResetCache();

				var paramsGetUsers = new ParamsGetUsers
				{
					PageIndex = pageIndex,
					ItemsPerPage = itemsPerPage,
					Filter = userFilterModel,
					CancellationToken = CancellationToken.None,
					MultiTenancyConfig = multiTenancyConfig,
					Domains = GetDomains(multiTenancyConfig)
				};

				// Like the synchronous GetUsers, but afterwards the email addresses of the page's
				// users are replaced with the current AD addresses in the returned models; nothing
				// is written back to the store.
				GetUsersThreadedAndSyncEmails(paramsGetUsers);

				return paramsGetUsers.Results;
			}
			finally
			{
				logger.Trace("GetUsers ... leaving");
			}
		}
		/// <summary>
		/// Gets all users with the specified security identifier.
		/// </summary>
		/// <param name="securityIdentifier">SecurityIdentifier of the user.</param>
		/// <returns>
		/// List of technology users.
		/// </returns>
		public UserDomainModel GetUser(string securityIdentifier)
		{
			logger.Trace("GetUser ... entering");
			UserDomainModel userDomainModel = null;
			DirectoryEntry queryResult = null;
			try
			{
				// The store returns a DirectoryEntry or null. The entry is converted and then
				// disposed in finally, so the caller receives only the model, or null when no
				// entry has that SID.
				queryResult = repository.UserStore.GetUser(securityIdentifier);
				if (queryResult != null)
				{
					userDomainModel = queryResult.ToDomain();
				}
			}
			finally
			{
				queryResult?.Dispose();
				logger.Trace("GetUser ... leaving");
			}
			return userDomainModel;
		}

		/// <summary>
		/// Gets all userIDs from the ADLDS
		/// </summary>
		/// <returns>All user IDs from the AD LDS</returns>
		public IEnumerable<string> GetAllUserIDsFromAdLds()
		{
			logger.Trace("GetAllUserIDsFromAdLds ... entering");
			// Matches user entries where the rights attribute has any value (=*). Only the Name
			// attribute is requested and returned, and the mapping is deferred until the caller
			// enumerates.
			var userFilter = $"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})" +
				"(DalroTo-cbUserRights=*))";
			var properties = new[] { ActiveDirectoryUsersAndGroupsProperties.Name };
			try
			{
				var queryResult = repository.UserStore.GetUsers(userFilter, properties);

				return queryResult.Select(x => x.ToDomain()).Select(model => model.Name);
			}
			finally
			{
				logger.Trace("GetAllUserIDsFromAdLds ... leaving");
			}
		}

		public SearchResultCollection GetUsersFromAdLds(string filter = null, List<string> requestedProperties = null)
		{
			// Passes through to the store, null filter and null property list included; the caller
			// owns the returned SearchResultCollection and must dispose it.
			var queryResult = repository.UserStore.GetUsersCollection(filter, requestedProperties);
			return queryResult;
		}

		/// <summary>
		/// Gets all userIDs which are enabled from the ADLDS
		/// </summary>
		/// <returns>All user IDs from the AD LDS</returns>
		public IEnumerable<string> GetEnabledUserSidsFromAdLds()
		{
			logger.Trace("GetEnabledUserSidsFromAdLds ... entering");
			// Selects stored users whose DalroTo attribute equals TRUE and returns their SIDs,
			// mapped lazily like the other queries here.
			var userFilter =
				$"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})" +
				$"({ActiveDirectoryUserProperties.DalroTo}=TRUE))";
			var properties = new[] { ActiveDirectoryUserProperties.SecurityIdentifier };
			try
			{
				var queryResult = repository.UserStore.GetUsers(userFilter, properties);

				return queryResult.Select(x => x.ToDomain()).Select(model => model.SecurityIdentifier);
			}
			finally
			{
				logger.Trace("GetEnabledUserSidsFromAdLds ... leaving");
			}
		}

		/// <summary>
		/// Gets the TP settings.
		/// </summary>
		/// <param name="userIds">The user id.</param>
		/// <returns>
		/// The settings.
		/// </returns>
		public List<DalroToSettingsModel> GetSettings(string[] userIds)
		{
			logger.Trace("GetSettings...");

			// A null or empty request returns an empty list without querying the store or the
			// license manager.
			if (userIds == null || userIds.Length == 0)
			{
				logger.Info("No userIds found in request. Returning empty list.");
				logger.Trace("GetSettings ... leaving");
				return new List<DalroToSettingsModel>();
			}
			var sb = new StringBuilder();

			try
			{
				// Several IDs become an OR with one clause per SID; two SIDs give
				// (|(|(sid=A))(|(sid=B))). Empty IDs are skipped, and each value is escaped so
				// characters such as * or ( cannot change the filter.
				if (userIds.Length > 1)
				{
					sb.Append("(|");
					foreach (var userId in userIds)
					{
						if (string.IsNullOrEmpty(userId))
						{
							continue;
						}
						sb.Append($"(|({ActiveDirectoryUserProperties.SecurityIdentifier}={userId.EscapeLdapSearchFilter()}))");
					}
					sb.Append(")");
				}
				else
				{
					// A single ID gets one clause without the outer OR wrapper.
					sb.Append($"(|({ActiveDirectoryUserProperties.SecurityIdentifier}={userIds[0]?.EscapeLdapSearchFilter()}))");
				}

				var userFilter = $"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass}){sb})";
				logger.Trace("Created AD search filter: " + userFilter);

				// Every matching entry becomes a settings model; the license type is read once and
				// stamped on all of them.
				var settings = repository.UserStore.GetUsers(userFilter).Select(x => x.ToDomain()).ToDalroToSettingsModel().ToList();
				var licInfo = licenseManager.GetLicenseInfo().LicenseType.ToString();
				foreach (var setting in settings)
				{
					setting.LicenseType = licInfo;
				}

				return settings;
			}
			finally
			{
				logger.Trace("GetSettings ... leaving");
			}
		}

		/// <summary>
		/// Checks if user exists.
		/// </summary>
		/// <param name="securityIdentifier">Security identifier of the user.</param>
		/// <param name="deletionflag">Flag which indicates whether the user is marked for deletion or not.</param>
		/// <returns>True if user exists, otherwise false.</returns>
		public bool CheckIfUserExists(string securityIdentifier, Enums.DeletionFlag deletionflag)
		{
			logger.Trace("CheckIfUserExists ... entering");

			string deletionFilter;
		    // Marked means the attribute equals TRUE. Not marked is the LDAP negation, so an
		    // absent or FALSE attribute both count as not marked. Any other flag throws
		    // ArgumentException before the store is queried.
		    switch (deletionflag)
		    {
		        case Enums.DeletionFlag.IsMarkedForDeletion:
		            deletionFilter = $"{ActiveDirectoryUserProperties.IsMarkedForDeletion}=TRUE";
		            break;
		        case Enums.DeletionFlag.IsNotMarkedForDeletion:
		            deletionFilter = $"!({ActiveDirectoryUserProperties.IsMarkedForDeletion}=TRUE)";
		            break;
		        default:
		            throw new ArgumentException(@"Unsupported deletion flag has been passed.");
		    }

            // Combines object class, escaped SID and deletion clause with AND; only the SID
            // attribute is fetched, since only existence matters.
            var userFilter = $"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})(|({ActiveDirectoryUserProperties.SecurityIdentifier}={securityIdentifier.EscapeLdapSearchFilter()}))({deletionFilter}))";
			var properties = new[] { ActiveDirectoryUserProperties.SecurityIdentifier };
			try
			{
				var queryResult = repository.UserStore.GetUsers(userFilter, properties);
				return queryResult.Any();
			}
			finally
			{
				logger.Trace("CheckIfUserExists ... leaving");
			}
		}

		/// <summary>
		/// Updates all information of the user (besides the password) and overwrites everything even if the values already exist.
		/// </summary>
		/// <param name="userDomainModel">The new user.</param>
		public void UpdateUser(UserDomainModel userDomainModel)
		{
			logger.Trace("UpdateUser ... entering");

			DirectoryEntry userEntry = null;
			try
			{
				userEntry = repository.UserStore.GetUser(userDomainModel.SecurityIdentifier);

				// A SID that is not in the store is ignored and nothing is written.
				if (userEntry == null) return;

				userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToMobilePrintServerEnabled, userDomainModel.EnabledMobilePrint);

				// A blank display name never overwrites the stored one; logon name, email and the
				// disabled flag are always written from the model.
				if (!string.IsNullOrWhiteSpace(userDomainModel.DisplayName))
				{
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DisplayName, userDomainModel.DisplayName);
				}

				userEntry.SetSingleValue(ActiveDirectoryUserProperties.LogonName, userDomainModel.LogonName);
				userEntry.SetSingleValue(ActiveDirectoryUserProperties.EmailAddress, userDomainModel.EmailAddress);
				userEntry.SetSingleValue(ActiveDirectoryUserProperties.DisabledFlag, !userDomainModel.EnabledActiveDirectory);

				// For mobile-print users the email and root changes go through the store
				// separately; a failure in either is logged and does not stop the commit below.
				if (userDomainModel.EnabledMobilePrint)
				{
					try
					{
						repository.UserStore.ChangeEMailAddress(userDomainModel.EmailAddress,userEntry);
					}
					catch (Exception e)
					{
						logger.ErrorException(string.Empty, e);
					}

					try
					{
						repository.UserStore.ChangeCbRoot(userEntry);
					}
					catch (Exception e)
					{
						logger.ErrorException(string.Empty, e);
					}
				}

				// Reads the stored DalroTo flag. Stored false with the model true enables the user
				// and stamps the time. An absent flag with the model true does the same and also
				// clears the deletion mark. A model value of false always writes false. Stored
				// true with the model true writes nothing, which keeps the first enable time.
				var enabledTp = userEntry.GetPropertyValueAsBool(ActiveDirectoryUserProperties.DalroTo);

				if (enabledTp.HasValue && !enabledTp.Value && userDomainModel.EnabledDalroTo)
				{
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroTo, userDomainModel.EnabledDalroTo);
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToTime, DateTime.UtcNow);
				}
				if (!enabledTp.HasValue && userDomainModel.EnabledDalroTo)
				{
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroTo, userDomainModel.EnabledDalroTo);
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroToTime, DateTime.UtcNow);
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.IsMarkedForDeletion, false);
				}
				if (!userDomainModel.EnabledDalroTo)
				{
					userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroTo, userDomainModel.EnabledDalroTo);
				}

				// One commit sends all staged changes; the entry is disposed in finally either
				// way.
				userEntry.CommitChanges();
			}
			finally
			{
				userEntry?.Dispose();
				logger.Trace("UpdateUser ... leaving");
			}
		}

		/// <summary>
		/// Marks the user for removal.
		/// </summary>
		/// <param name="securityIdentifier">The security identifier.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>True operation was successful, otherwise false.</returns>
		public Tuple<bool, UserException> UserMarkForRemoval(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("UserMarkForRemoval ... entering");
			try
			{
				// Loads the stored user; when there is none, the general branch below returns
				// (false, null).
				var user = GetUser(securityIdentifier);
				var licenseInfo = licenseManager.GetLicenseInfo();

				var serviceProviderApproval = LicenseTypeServiceProvider.Unknown;

				// The AD check below runs only when service-provider licenses exist and their
				// count is below 91; otherwise only the general removal branch runs.
				if (licenseInfo.ServiceProviderLicenses.Count > 0 && licenseInfo.ServiceProviderLicensesCount < 91)
				{
					serviceProviderApproval = LicenseTypeServiceProvider.Less91;
				}

				if (serviceProviderApproval == LicenseTypeServiceProvider.Less91)
				{
					try
					{
						// In this mode an account that is still found in AD is not removed: if the
						// lookup returns normally, the result is (false, FailedRemoveUsers).
						activeDirectoryStore.GetUserPrincipalBySid(user.SecurityIdentifier, multiTenancyConfig);

						return new Tuple<bool, UserException>(false, new UserException(UserException.ErrorCodes.FailedRemoveUsers));
					}
					catch (AggregateException agg)
					{
						// Errors from the lookup may come wrapped in an AggregateException; only
						// an inner FailedFindUser, meaning the account is gone from AD, leads to
						// removal. A blocked user is only marked, any other user is deleted.
						foreach (var x in agg.InnerExceptions)
						{
							if (x is AdException && (x as AdException).ErrorCode == (int)AdException.ErrorCodes.FailedFindUser)
							{
								if (user.IsBlocked)
								{
									ToggleMarkForRemoval(securityIdentifier, true);
								}
								else
								{
									repository.UserStore.DeleteUser(user.SecurityIdentifier);
								}
							}
						}
					}
					catch (AdException ex1)
					{
						// An AdException other than FailedFindUser ends the call with (true,
						// null), and the store is left unchanged.
						if (ex1.ErrorCode != (int)AdException.ErrorCodes.FailedFindUser)
						{
							return new Tuple<bool, UserException>(true, null);
						}
						if (user.IsBlocked)
						{
							ToggleMarkForRemoval(securityIdentifier, true);
						}
						else
						{
							repository.UserStore.DeleteUser(user.SecurityIdentifier);
						}
					}
				}

				// General rule: a blocked user is kept but marked for deletion, and an unblocked
				// user is deleted from the store at once.
				if (user != null)
				{
					if (user.IsBlocked)
					{
						ToggleMarkForRemoval(securityIdentifier, true);
					}
					else
					{
						repository.UserStore.DeleteUser(user.SecurityIdentifier);
					}
				}
				else
				{
					// No stored user: the result is (false, null), a failure without an exception
					// attached.
					return new Tuple<bool, UserException>(false, null);
				}

				return new Tuple<bool, UserException>(true, null);
			}
			finally
			{
				logger.Trace("UserMarkForRemoval ... leaving");
			}
		}

		/// <summary>
		/// Toggles whether a user should be marked for removal.
		/// </summary>
		/// <param name="securityIdentifier">The security identifier.</param>
		/// <param name="enable">A flag controlling whether to enable or disable marking for removal.</param>
		public void ToggleMarkForRemoval(string securityIdentifier, bool enable)
		{
			logger.Trace("ToggleMarkForRemoval ... entering");

			DirectoryEntry userEntry = null;
			try
			{
				userEntry = repository.UserStore.GetUser(securityIdentifier);

				// Unknown SIDs are ignored. Otherwise only the deletion flag is written, and
				// DeleteUsersMarkedForRemoval later deletes flagged entries once they are old
				// enough.
				if (userEntry == null) return;

				userEntry.SetSingleValue(ActiveDirectoryUserProperties.IsMarkedForDeletion, enable);

				userEntry.CommitChanges();
			}
			finally
			{
				userEntry?.Dispose();
				logger.Trace("ToggleMarkForRemoval ... leaving");
			}
		}

		/// <summary>
		/// Marks the removed ad users as deleted.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of UserDomainModel.</returns>
		public List<UserDomainModel> MarkRemovedAdUsersAsDeleted(string[] userIds, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("MarkRemovedADUsersAsDeleted...");

			var operationResults = new List<UserDomainModel>();
			foreach (var userId in userIds)
			{
				try
				{
					// A SID that still resolves in AD is left alone. One that resolves to null
					// goes through UserMarkForRemoval, and the stored state afterwards is added to
					// the result; that state is null if the user was deleted.
					var exist = activeDirectoryStore.GetUserPrincipalBySid(userId, multiTenancyConfig) != null;
					if (exist == false)
					{
						UserMarkForRemoval(userId, multiTenancyConfig);
						var operationResult = GetUser(userId);
						operationResults.Add(operationResult);
					}
				}
				catch (AdException ex)
				{
					// Any AdException stops the loop, so the remaining SIDs are not checked and no
					// sync is started.
					throw ex;
				}
			}

			// Fire-and-forget Cclucs sync; the method returns without waiting for it.
			Task.Run(() =>
			{
				return repository.CclucsStore.SyncCclucsAsync();
			});

			return operationResults;
		}

		/// <summary>
		/// Undoes the remove users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="sessionHandle">Session Handle.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		public void UndoRemoveUsers(string[] userIds, IntPtr sessionHandle, HttpResponseBase httpResponseBase)
		{
			logger.Trace("UndoRemoveUsers ... entering");
			// ThreadedUndoRemove does the per-user work with the caller's session handle. The sync
			// time is then updated with false, and a Cclucs sync is started without waiting.
			var threadedUndoRemove = new ThreadedUndoRemove(this);
			threadedUndoRemove.Start(userIds, sessionHandle);

			repository.MobilePrintServerStore.UpdateUserSyncTime(false);
			Task.Run(() =>
			{
				return repository.CclucsStore.SyncCclucsAsync();
			});
			logger.Trace("UndoRemoveUsers ... leaving");
		}

		/// <summary>
		/// Unlocks the users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		public void UnlockUsers(string[] userIds)
		{
			logger.Trace("UnlockUsers...");

			foreach (var userId in userIds)
			{
				// The entry is opened by the store path built from the SID instead of being
				// searched for. Writing null clears the managed group SID list, and each user is
				// committed on its own.
				using (var userEntry = new DirectoryEntry(repository.UserStore.GetUserPath(userId)))
				{
					ActiveDirectory.SetSingleValue(userEntry, ActiveDirectoryUserProperties.ManagedGroupSidList, null);
					userEntry.CommitChanges();
				}
			}
		}

		/// <summary>
		/// Sets the technology user settings.
		/// </summary>
		/// <param name="entityIds">The user ids.</param>
		/// <param name="tpSettings">The technology user settings.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <param name="sessionHandle">Session Handle.</param>
		/// <returns>List of operation results.</returns>
		public List<CcsUserOperationResult> SetSettings(string[] entityIds, DalroToSettingsModel tpSettings, HttpResponseBase httpResponseBase, IntPtr sessionHandle)
		{
			logger.Trace("SetSettings...");

			// The settings object is required, and a request without IDs is rejected with
			// ApplicationException before any store access.
			if (tpSettings == null)
			{
				throw new ArgumentNullException("tpSettings");
			}

			if (entityIds == null)
			{
				throw new ApplicationException("Missing entityIds attribute in update request.");
			}
			var users = new List<UserDomainModel>();

			foreach (var entityId in entityIds)
			{
				// IDs with no stored user are dropped silently, so the results cover only users
				// found in the store.
				var user = GetUser(entityId);
				if (user != null)
				{
					users.Add(user);
				}
			}

			// Users are split by their current state: already enabled, disabled and blocked,
			// disabled and not blocked. Only the last group is passed to CheckForUser, with its
			// size; e.g. 5 disabled, unblocked users are checked against 5 licenses. Each group
			// then gets its own ThreadedUpdate run with the same settings.
			var ids4Enable = users.Where(x => x.EnabledDalroTo).ToIdList();
			var ids4Add = users.Where(x => !x.EnabledDalroTo && x.IsBlocked).ToIdList();
			var ids4Disable = users.Where(x => !x.EnabledDalroTo && !x.IsBlocked).ToIdList();

			var ccsUserOperationResults = new List<CcsUserOperationResult>();

			repository.MobilePrintServerStore.UpdateUserSyncTime(false);

			if (ids4Enable.Any())
			{
				var threadedUpdate = new ThreadedUpdate(this);
				var updateResults = threadedUpdate.Start(ids4Enable.ToArray(), tpSettings, sessionHandle);
				ccsUserOperationResults.AddRange(updateResults);
			}

			if (ids4Add.Any())
			{
				var threadedUpdate = new ThreadedUpdate(this);
				var updateResults = threadedUpdate.Start(ids4Add.ToArray(), tpSettings, sessionHandle);
				ccsUserOperationResults.AddRange(updateResults);
			}

			if (ids4Disable.Any())
			{
				licenseManager.CheckForUser(ids4Disable.Count());
				var threadedUpdate = new ThreadedUpdate(this);
				var updateResults = threadedUpdate.Start(ids4Disable.ToArray(), tpSettings, sessionHandle);
				ccsUserOperationResults.AddRange(updateResults);
			}

			// Unlike the other calls, this sync is waited for, so the method returns only after
			// SyncCclucsAsync completes; a failure in it arrives as an AggregateException from
			// Wait.
			Task.Run(() =>
			{
				return repository.CclucsStore.SyncCclucsAsync();
			}).Wait();

			return ccsUserOperationResults;
		}

		/// <summary>
		/// Cleans up users that were marked for removal from technology.
		/// </summary>
		/// <returns>The removed users.</returns>
		public List<UserDomainModel> CleanUpMarkedForRemovalUsers()
		{
			logger.Trace("CleanUpMarkedForRemovalUsers ... entering");
			try
			{
				// Returns only the users that the age rule actually deleted; then the mobile
				// server sync time is updated with false.
				var userDomainModelList = DeleteUsersMarkedForRemoval();
				repository.MobilePrintServerStore.UpdateUserSyncTime(false);
				return userDomainModelList;
			}
			finally
			{
				logger.Trace("CleanUpMarkedForRemovalUsers ... leaving");
			}
		}

		/// <summary>
		/// Removes the users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		public void RemoveUsers(string[] userIds, MultiTenancyConfigModel multiTenancyConfig, HttpResponseBase httpResponseBase)
		{
			logger.Trace("RemoveUsers...");

			var threadedMultiple = new ThreadedRemove(this);
			// ThreadedRemove returns (success, exception) pairs. The age-based purge, the sync
			// time update and a fire-and-forget Cclucs sync follow, whatever those pairs hold.
			var userOperationResult = threadedMultiple.Start(userIds, multiTenancyConfig);
			DeleteUsersMarkedForRemoval();
			repository.MobilePrintServerStore.UpdateUserSyncTime(false);
			Task.Run(() =>
			{
				return repository.CclucsStore.SyncCclucsAsync();
			});
			// Only the first pair is inspected; when it failed, its exception is thrown after all
			// store changes and the purge have already happened.
			if (userOperationResult.Any())
			{
				var userOperation = userOperationResult.FirstOrDefault();
				if (userOperation != null)
				{
					var operation = userOperation;
					if (!operation.Item1 && operation != null)
					{
						throw operation.Item2;
					}
				}
			}

			logger.Trace("RemoveUsers ... leaving");
		}

		#endregion

		/// <summary>
		/// Domains visible under the tenancy config; the callers skip entries whose StatusOk is
		/// false.
		/// </summary>
		public IEnumerable<DomainModel> GetDomains(MultiTenancyConfigModel multiTenancyConfig)
		{
			return activeDirectoryStore.GetDomains(multiTenancyConfig);
		}

		public UserPrincipalModel GetUserPrincipalBySid(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig)
		{
			return activeDirectoryStore.GetUserPrincipalBySid(securityIdentifier, multiTenancyConfig);
		}

		/// <summary>
		/// Builds the principal model from an entry already loaded by a search, so no further AD
		/// lookup is made; the SID comes from the argument and the email from the mail attribute.
		/// </summary>
		public UserPrincipalModel GetUserPrincipalBySidEx(DirectoryEntry directoryEntry, string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig)
		{
			var userPrinc = new UserPrincipalModel
			{
				DisplayName = ActiveDirectory.GetPropertyValueAsString(directoryEntry, ActiveDirectoryUserProperties.DisplayName),
				EmailAddress = ActiveDirectory.GetPropertyValueAsString(directoryEntry, "mail"),
				UserPrincipalName = ActiveDirectory.GetPropertyValueAsString(directoryEntry, ActiveDirectoryUserProperties.UserPrincipalName),
				SamAccountName = ActiveDirectory.GetPropertyValueAsString(directoryEntry, ActiveDirectoryUserProperties.SamAccountName),
				SecurityIdentifier = securityIdentifier,
				DistinguishedName = ActiveDirectory.GetPropertyValueAsString(directoryEntry, ActiveDirectoryUserProperties.DistinguishedName),
				Enabled = ActiveDirectory.IsUserEnabled(directoryEntry)
			};
			return userPrinc;
		}

		public UserPrincipalModel GetUserPrincipalByUserPrincipalName(string userPrincipalName, MultiTenancyConfigModel multiTenancyConfig)
		{
			return activeDirectoryStore.GetUserPrincipalByUserPrincipalName(userPrincipalName, multiTenancyConfig);
		}

		public UserPrincipalModel GetUserPrincipalBySamAccountName(string samAccountName, MultiTenancyConfigModel multiTenancyConfig)
		{
			return activeDirectoryStore.GetUserPrincipalBySamAccountName(samAccountName, multiTenancyConfig);
		}

		/// <summary>
		/// Finds the ad user.
		/// At least one parameter of UPN, eMail or DisplayName must be provided.
		/// If all parameters are provided it will return users that matches all parameter.
		/// If multiple DisplayNames are provided (spaces) the search will result users that contains all provided strings in the display name.
		/// </summary>
		/// <param name="adSearchModel">The ad search model.</param>
		/// <param name="loadAll">If set to true, all users will be returned.</param>
		/// <param name="httpResponseBase">The HTTP response src.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>Userdetails</returns>
		public UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> FindAdUser(AdSearchModel adSearchModel, bool loadAll, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("FindADUser...");

			var parameterObj = new ParamsFindAdObjects();

			parameterObj.SearchModel = adSearchModel;
			parameterObj.UserAndGroupDomainModelDomainModelList = new UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel>();

			// loadAll lifts the MaxAduserCount cap of 1500 and also skips the sort and trim after
			// the search.
			if (loadAll)
			{
				parameterObj.MaxUserCount = int.MaxValue;
			}
			else
			{
				parameterObj.MaxUserCount = MaxAduserCount;
			}

			parameterObj.MultiTenancyConfig = multiTenancyConfig;

			// The search runs on its own thread and fills parameterObj, which both threads share;
			// this thread polls every 500 ms and aborts the search when the client disconnects.
			var thread = new Thread(ThreadFindAdUser);
			thread.Start(parameterObj);
			while (true)
			{
				logger.Info("Wait for find ad user thread (500ms).");

				var isFinished = thread.Join(500);
				if (isFinished)
				{
					break;
				}
				if (httpResponseBase == null || httpResponseBase.IsClientConnected)
				{
					continue;
				}
				logger.Info("FindADUser was canceled by user. Abort search thread.");

				if (thread.IsAlive)
				{
					thread.Abort();
				}

				return new UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel>();
			}

			// A capped search is sorted by display name and trimmed to MaxAduserCount entries from
			// offset 0.
			if (!loadAll)
			{
				logger.Info("Finished loading items. Now do some sorting operations.");
				SortUserAndGroupModelList(parameterObj.UserAndGroupDomainModelDomainModelList, 0, parameterObj.MaxUserCount);
			}

			logger.Trace("FindADUser...done.");

			return parameterObj.UserAndGroupDomainModelDomainModelList;
		}

		/// <summary>
		/// Gets the ad folders.
		/// </summary>
		/// <param name="path">The path to the folders.</param>
		/// <returns>List of AD folders.</returns>
		public AdFolderListModel GetAdFolders(string path)
		{
			logger.Trace("GetADFolders...");

			// A null or empty path throws before any directory access.
			if (string.IsNullOrEmpty(path))
			{
				throw new System.ArgumentNullException("path");
			}

			// Uses the configured connection flags, or Secure when none are configured.
			var connectionFlags = AdUtilsFlagsManager.GetAdConnectionFlags().GetValueOrDefault(AuthenticationTypes.Secure);

			var adFolderListModel = new AdFolderListModel();

			using (var distinguishedNameEntry = new DirectoryEntry(path, null, null, connectionFlags))
			{
				using (var searcherCurrentOuFolders = new DirectorySearcher(distinguishedNameEntry))
				{
					// Searches only one level below path, for containers, OUs and builtin-domain
					// objects, in pages of 1000.
					searcherCurrentOuFolders.Filter = $"(|(ObjectClass={ActiveDirectoryUsersAndGroupsProperties.ContainerClass})(ObjectClass={ActiveDirectoryUsersAndGroupsProperties.OrganizationalUnitClass})(ObjectClass={ActiveDirectoryUsersAndGroupsProperties.BuiltInDomainClass}))";
					searcherCurrentOuFolders.PageSize = 1000;
					searcherCurrentOuFolders.SearchScope = SearchScope.OneLevel;
					using (var adFolderSearchResultCollection = searcherCurrentOuFolders.FindAll())
					{
						foreach (SearchResult searchResultOu in adFolderSearchResultCollection)
						{
							using (var ouEntry = searchResultOu.GetDirectoryEntry())
							{
								var folder = new AdFolderModel();
								// Entries without a name are skipped. Each folder's Id is its full
								// ADsPath, so it can be passed back as the next path.
								if (!ouEntry.Properties.Contains(ActiveDirectoryUsersAndGroupsProperties.Name))
								{
									continue;
								}
								folder.DisplayName = ouEntry.Properties[ActiveDirectoryUsersAndGroupsProperties.Name].Value.ToString();
								folder.Id = ouEntry.Path;

								adFolderListModel.AdFolderModelList.Add(folder);
							}
						}
					}

					// Only when subfolders were found is the same one-level searcher reused to
					// test for any user or group; the first hit sets the flags and stops.
					if (adFolderListModel.AdFolderModelList.Count > 0)
					{
						searcherCurrentOuFolders.Filter = "(|(objectClass=User)(objectClass=Group))";
						using (var searchResultCollection = searcherCurrentOuFolders.FindAll())
						{
							foreach (var _ in searchResultCollection)
							{
								adFolderListModel.UsersInCurrentOU = true;
								adFolderListModel.CurrentOUPath = path;
								break;
							}
						}
					}
				}
			}
			return adFolderListModel;
		}

		/// <summary>
		/// Gets the AD users and groups given by the specified AD folder path.
		/// </summary>
		/// <param name="adFolderPaths">The ad folder paths.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <param name="searchInSubFolder">if set to <c>true</c> it will search recursive in all subfolders.</param>
		/// <param name="justGroups">if set to <c>true</c> it will just search for groups.</param>
		/// <param name="maxCount">The max count.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of all users in folder.</returns>
		public UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> GetAdUsersAndGroupsFromFolder(string[] adFolderPaths, string filter, HttpResponseBase httpResponseBase, bool searchInSubFolder, bool justGroups, int maxCount, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("GetAdUsersAndGroupsFromFolder ... entering");

			// At least one path is required; an empty array throws like a null one.
			if (adFolderPaths == null || adFolderPaths.Length == 0)
			{
				throw new ArgumentNullException("adFolderPaths");
			}

			var parameterObj = new ParamsFindAdObjects();

			parameterObj.Filter = filter;
			parameterObj.GroupsOnly = justGroups;
			parameterObj.SearchInSubFolder = searchInSubFolder;
			// -1 means no offset. ExamineAdPath may replace it with the number from an 'offset:'
			// token in the filter, and the sort then skips that many entries.
			parameterObj.Offset = -1;
			parameterObj.UserAndGroupDomainModelDomainModelList = new UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel>();
			// The list starts as complete; ExamineAdPath clears IsComplete when the 1500-entry
			// limit stops a path.
			parameterObj.UserAndGroupDomainModelDomainModelList.IsComplete = true;
			parameterObj.MultiTenancyConfig = multiTenancyConfig;
			// The duplicate filter exists only in groups-only mode, where a group found on several
			// paths is listed once.
			if (parameterObj.GroupsOnly)
			{
				logger.Info("Initialize groupDuplicateFilter...");

				parameterObj.GroupDuplicateFilter = new List<string>();
			}

			logger.Info($"Iterate through all {adFolderPaths.Length} path(s)...");

			// Paths are examined in order and all add to the same list; httpResponseBase must not
			// be null, because its disconnect token is read on each pass.
			foreach (var path in adFolderPaths)
			{
				parameterObj.AdFolderPath = path;

				logger.Info($"Examine path '{parameterObj.AdFolderPath}'...");

				parameterObj = ExamineAdPath(parameterObj, httpResponseBase.ClientDisconnectedToken);
			}

			logger.Info("Finished loading items. Now do some sorting operations.");

			// The combined results are sorted by display name, then trimmed from the offset to
			// maxCount entries.
			SortUserAndGroupModelList(parameterObj.UserAndGroupDomainModelDomainModelList, parameterObj.Offset, maxCount);

			return parameterObj.UserAndGroupDomainModelDomainModelList;
		}

		/// <summary>
		/// Gets the disabled ad users.
		/// </summary>
		/// <param name="userIds">The identifiers of the users.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>List of technology users.</returns>
		public List<UserDomainModel> GetDisabledAdUsers(string[] userIds, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("GetDisabledADUsers...");

			var adUsers = new List<UserDomainModel>();

			foreach (var userId in userIds)
			{
				try
				{
					// IsDisabledInActiveDirectory also returns true when the lookup throws, so
					// accounts missing from AD are listed too. Any exception for one user, a null
					// stored user included, skips just that user.
					var exist = IsDisabledInActiveDirectory(userId, multiTenancyConfig);
					if (exist == false)
					{
						continue;
					}

					var userModel = GetUser(userId);
					userModel.EnabledActiveDirectory = false;
					adUsers.Add(userModel);
				}
				catch (Exception)
				{
				}
			}

			return adUsers;
		}

		/// <summary>
		/// Updates a specified user with the latest informations from AD.
		/// </summary>
		/// <param name="userDomainModel">The user's id.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>Returns the updated userdomainmodel.</returns>
		public UserDomainModel UpdateUserProperties(UserDomainModel userDomainModel, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("UpdateUserProperties ... entering");

			// A model that already has a display name is returned unchanged, without an AD lookup
			// or a store write; only a blank display name triggers the refresh.
			if (!string.IsNullOrWhiteSpace(userDomainModel.DisplayName))
			{
				logger.Trace("UpdateUserProperties ... leaving");
				return userDomainModel;
			}

			try
			{
				try
				{
					var userPrincipal = GetUserPrincipalBySid(userDomainModel.SecurityIdentifier, multiTenancyConfig);

					if (!string.IsNullOrWhiteSpace(userPrincipal.EmailAddress))
					{
						if (string.IsNullOrWhiteSpace(userDomainModel.EmailAddress))
						{
							userDomainModel.EmailAddress = userPrincipal.EmailAddress;
						}
						else
						{
							var position = userPrincipal.EmailAddress.IndexOf('@');
							var domainLastAd = userPrincipal.EmailAddress.Substring(position);
							var domainTechnology = userDomainModel.EmailAddress.Substring(userDomainModel.EmailAddress.IndexOf('@'));
							if (String.Compare(domainLastAd, domainTechnology, StringComparison.OrdinalIgnoreCase) == 0)
							{
								userDomainModel.EmailAddress = userPrincipal.EmailAddress;
							}
						}
					}
					// The logon name is the AD UPN when present, otherwise the principal's
					// LogonName.
					if (!string.IsNullOrWhiteSpace(userPrincipal.UserPrincipalName))
					{
						userDomainModel.LogonName = userPrincipal.UserPrincipalName;
					}
					else
					{
						userDomainModel.LogonName = userPrincipal.LogonName;
					}

					// The display name falls back from the AD display name to the sAMAccountName,
					// and then to the logon name set just above.
					if(!string.IsNullOrEmpty(userPrincipal.DisplayName))
                    {
						userDomainModel.DisplayName = userPrincipal.DisplayName;
                    }
					else if (!string.IsNullOrEmpty(userPrincipal.SamAccountName))
					{
						userDomainModel.DisplayName = userPrincipal.SamAccountName;
					}
                    else
					{
						userDomainModel.DisplayName = userDomainModel.LogonName;
					}
				}
				catch (AdException ex)
				{
					// A missing AD account returns the model unsaved. Any other AdException falls
					// through to UpdateUser, which saves the fields changed so far.
					if (ex.ErrorCode == (int)AdException.ErrorCodes.FailedFindUser)
					{
						logger.Warn($"User not found in Active Directory: {userDomainModel.SecurityIdentifier}");
						return userDomainModel;
					}
				}
				catch (Exception ex)
				{
					// Any other failure is logged and the model returned without saving.
					logger.ErrorException(string.Empty, ex);
					return userDomainModel;
				}

				// Writes the refreshed fields through UpdateUser, then starts a Cclucs sync
				// without waiting for it.
				UpdateUser(userDomainModel);

				Task.Run(() =>
				{ 
					return repository.CclucsStore.SyncCclucsAsync();
				});
				

				return userDomainModel;
			}
			finally
			{
				logger.Trace("UpdateUserProperties ... leaving");
			}
		}

		/// <summary>
		/// Gets the mobile server model.
		/// </summary>
		/// <returns>The mobile server model.</returns>
		public Cyrarix.Common.Models.MobileServerModel GetMobileServerModel()
		{
			logger.Trace("GetMobileServerModel...");

			var mobileHostAddress = repository.MobilePrintServerStore.GetMobileServer();

			// When no server is stored, a model with an empty ExternalUrl is returned; in both
			// cases the current license type is attached.
			if (mobileHostAddress == null)
			{
				mobileHostAddress = new Cyrarix.Common.Models.MobileServerModel
				{
					ExternalUrl = String.Empty
				};
			}
			mobileHostAddress.LicenseType = licenseManager.GetLicenseInfo().LicenseType.ToString();
			return mobileHostAddress;
		}

		/// <summary>
		/// Tpnses the sync users.
		/// </summary>
		public void TpnsSyncUsers()
		{
			logger.Trace("TPNSSyncUsers...");

			var mobileServer = repository.MobilePrintServerStore.GetMobileServer();
			var externalUrl = mobileServer.ExternalUrl;

			// The endpoint is built from the stored external URL: an external URL X gives
			// X/TPMobilePrint/v1/TPNSSyncUsers.
			var uri = $@"{externalUrl}/TPMobilePrint/v1/TPNSSyncUsers";
			logger.InfoFormat("Calling: '{0}'", uri);

			var request = WebRequest.Create(uri);
			request.Method = "GET";
			// Authenticates with the default credentials of the current security context.
			request.Credentials = CredentialCache.DefaultCredentials;
			// The sync time is updated with true before the request is sent, so it changes even
			// when the request fails.
			repository.MobilePrintServerStore.UpdateUserSyncTime(true);

			string responseFromServer;
			using (var response = request.GetResponse())
			{
				using (var dataStream = response.GetResponseStream())
				{
					using (var reader = new StreamReader(dataStream))
					{
						responseFromServer = reader.ReadToEnd();
					}
				}
			}

			var serial = new JavaScriptSerializer();
			// The JSON body is deserialised into SyncResponseModel, and any status other than 0
			// throws FailedSyncUsers; HTTP failures surface earlier, as exceptions from
			// GetResponse.
			var syncResponse = serial.Deserialize<SyncResponseModel>(responseFromServer);

			logger.InfoFormat("Web response : '{0}'", responseFromServer);

			if (syncResponse.Status != 0)
			{
				throw new UserException(UserException.ErrorCodes.FailedSyncUsers);
			}
		}

		/// <summary>
		/// Gets the free license count.
		/// </summary>
		/// <returns>returns a tuple with "free license count is unlimited" and the "free license count"</returns>
		public Tuple<bool, int> GetFreeLicenseCount()
		{
			var freeLicenseCountIsNotLimited = false;
			// Item1 is true when the license count is unlimited, and Item2 carries the free count.
			var freeLicenseCount = licenseManager.GetFreeLicenseCount(out freeLicenseCountIsNotLimited);
			var tuple = new Tuple<bool, int>(freeLicenseCountIsNotLimited, freeLicenseCount);
			return tuple;
		}

		/// <summary>
		/// Validates the sync user.
		/// </summary>
		/// <param name="userDomainModel">User DomainModel.</param>
		/// <param name="markForRemoval">if set to <c>true</c> removes disabled users permanently from the LDS.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>AdSyncUsers.</returns>
		public AdSyncUser ValidateSyncUser(UserDomainModel userDomainModel, bool markForRemoval, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("ValidateSyncUser ... entering");
			// The sync record starts from the stored values; the AD values are compared with the
			// model below.
			var adSyncUserModel = new AdSyncUser
			{
				DisplayName = userDomainModel.DisplayName,
				Sid = userDomainModel.SecurityIdentifier,
				EmailAddress = userDomainModel.EmailAddress
			};

			var licenseInfo = licenseManager.GetLicenseInfo();

			var serviceProviderApproval = LicenseTypeServiceProvider.Unknown;

			// The same service-provider rule as in UserMarkForRemoval: service-provider licenses
			// exist and their count is below 91.
			if (licenseInfo.ServiceProviderLicenses.Count > 0 && licenseInfo.ServiceProviderLicensesCount < 91)
			{
				serviceProviderApproval = LicenseTypeServiceProvider.Less91;
			}

			try
			{
				UserPrincipalModel adUser = null;
				// A failed lookup is logged and handled like a missing AD account, with adUser
				// left null.
				try
				{
					adUser = activeDirectoryStore.GetUserPrincipalBySid(userDomainModel.SecurityIdentifier, multiTenancyConfig);
				}
				catch (Exception ex)
				{
					logger.ErrorException(string.Empty, ex);
				}

				if (adUser != null)
				{
					var save = false;

					// A case-insensitive difference in display name or email copies the AD value
					// into the model and marks it for saving.
					if (string.Compare(adUser.DisplayName, userDomainModel.DisplayName, StringComparison.OrdinalIgnoreCase) != 0)
					{
						userDomainModel.DisplayName = adUser.DisplayName;
						save = true;
					}
					if (string.Compare(adUser.EmailAddress, userDomainModel.EmailAddress, StringComparison.OrdinalIgnoreCase) != 0)
					{
						userDomainModel.EmailAddress = adUser.EmailAddress;
						save = true;
					}

					if (adSyncUserModel.AdUserSyncStatus == UserSyncStatus.Disabled && adSyncUserModel.UserSyncStatus == UserSyncStatus.Disabled)
					{
						save = true;
					}

					// Disabled AD account: under the service-provider rule the user is left out of
					// the result (null). Otherwise, with markForRemoval, the user is flagged for
					// deletion and reported as Marked if blocked, Removed if not; an existing
					// deletion mark reports Marked.
					if (!adUser.Enabled)
					{
						adSyncUserModel.AdUserSyncStatus = UserSyncStatus.Disabled;

						if (serviceProviderApproval == LicenseTypeServiceProvider.Less91)
						{
							return null;
						}

						if (markForRemoval)
						{
							ToggleMarkForRemoval(adSyncUserModel.Sid, true);
							if (userDomainModel.IsBlocked)
							{
								adSyncUserModel.UserSyncStatus = UserSyncStatus.Marked;
							}
							else
							{
								adSyncUserModel.UserSyncStatus = UserSyncStatus.Removed;
							}
						}

						if (userDomainModel.IsMarkedForDeletion)
						{
							adSyncUserModel.UserSyncStatus = UserSyncStatus.Marked;
						}

						if (String.Compare(userDomainModel.DisplayName, adUser.DisplayName, StringComparison.OrdinalIgnoreCase) != 0)
						{
							userDomainModel.DisplayName = adUser.DisplayName;
							save = true;
						}

						// An empty stored email takes the AD address and marks the model for
						// saving.
						if (string.IsNullOrWhiteSpace(userDomainModel.EmailAddress))
						{
							if (string.IsNullOrWhiteSpace(userDomainModel.EmailAddress))
							{
								userDomainModel.EmailAddress = adUser.EmailAddress;
								save = true;
							}
							else
							{
								var position = adUser.EmailAddress.IndexOf('@');
								var domainLastAd = adUser.EmailAddress.Substring(position);
								var domainTechnology = userDomainModel.EmailAddress.Substring(userDomainModel.EmailAddress.IndexOf('@'));
								if (String.Compare(domainLastAd, domainTechnology, StringComparison.OrdinalIgnoreCase) == 0)
								{
									if (String.Compare(adUser.EmailAddress, userDomainModel.EmailAddress, StringComparison.OrdinalIgnoreCase) != 0)
									{
										userDomainModel.EmailAddress = adUser.EmailAddress;
										save = true;
									}
								}
							}
						}
					}

					// All collected changes are written in one UpdateUser call.
					if (save)
					{
						UpdateUser(userDomainModel);
					}
				}
				else
				{
					// No AD account was found: the user is flagged for deletion and AD status is
					// reported as Removed; the stored status is Marked for blocked users and
					// Removed otherwise.
					ToggleMarkForRemoval(adSyncUserModel.Sid, true);
					adSyncUserModel.AdUserSyncStatus = UserSyncStatus.Removed;

					if (userDomainModel.IsBlocked)
					{
						adSyncUserModel.UserSyncStatus = UserSyncStatus.Marked;
					}
					else
					{
						adSyncUserModel.UserSyncStatus = UserSyncStatus.Removed;
					}
				}

				// Blocked users report when the block ends, as StatusDate with a text prefix.
				if (userDomainModel.BlockedUntil != null)
				{
					adSyncUserModel.AdditionalInformation = "License locked until ";
					adSyncUserModel.StatusDate = (DateTime)userDomainModel.BlockedUntil;
				}
				return adSyncUserModel;
			}
			catch (AdException ex)
			{
				// User does not exist in AD.
				logger.ErrorException(string.Empty, ex);
				logger.Trace("ValidateSyncUser ... leaving");
				// An AdException from the flagging or update steps also gives null.
				return null;
			}
			finally
			{
				logger.Trace("ValidateSyncUser ... leaving");
			}
		}

		/// <summary>
		/// This method clears the service's cache
		/// </summary>
		public void ResetCache()
		{
			logger.Trace("ResetCache ... entering");
			try
			{
				// Only the AD store's cache is cleared; the GetUsers variants call this before
				// every read.
				activeDirectoryStore.ResetCache();
			}
			finally
			{
				logger.Trace("ResetCache ... leaving");
			}
		}

		/// <summary>
		/// Updates the display name of the user.
		/// </summary>
		/// <param name="directoryEntry">The directory entry.</param>
		/// <param name="multiTenancyConfig"></param>
		private void UpdateDisplayName(DirectoryEntry directoryEntry, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("UpdateDisplayName ... entering");

			try
			{

				// Display name order: the AD display name, then the logon name when there is no
				// sAMAccountName, otherwise the sAMAccountName.
				var userDomainModel = directoryEntry.ToDomain();

				var userPrincipal = GetUserPrincipalBySid(userDomainModel.SecurityIdentifier, multiTenancyConfig);

				if (!string.IsNullOrEmpty(userPrincipal.DisplayName))
				{
					directoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DisplayName, userPrincipal.DisplayName);
				}
				else if (string.IsNullOrEmpty(userPrincipal.SamAccountName))
				{
					directoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DisplayName, userPrincipal.LogonName);
				}
				else
				{
					directoryEntry.SetSingleValue(ActiveDirectoryUserProperties.DisplayName, userPrincipal.SamAccountName);
				}

				// The logon name is filled only when the stored one is blank; one commit writes
				// both values.
				if (string.IsNullOrWhiteSpace(userDomainModel.LogonName))
				{
					directoryEntry.SetSingleValue(ActiveDirectoryUserProperties.LogonName, userPrincipal.LogonName);
				}

				directoryEntry.CommitChanges();
			}
			finally
			{
				logger.Trace("UpdateDisplayName ... leaving");
			}
		}

		/// <summary>
		/// Determines whether the specified "securityIdentifier" IsDisabledInActiveDirectory.
		/// </summary>
		/// <param name="securityIdentifier">The "securityIdentifier".</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>
		/// true or false.
		/// </returns>
		private bool IsDisabledInActiveDirectory(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("IsDisabledInActiveDirectory ... entering");
			try
			{
				// Any failure, including a missing account or a null principal, counts as disabled
				// (true).
				var userPrincipal = activeDirectoryStore.GetUserPrincipalBySid(securityIdentifier, multiTenancyConfig);
				return !userPrincipal.Enabled;
			}
			catch (Exception)
			{
				return true;

			}
			finally
			{
				logger.Trace("IsDisabledInActiveDirectory ... leaving");
			}
		}

		/// <summary>
		/// Disables the user.
		/// </summary>
		/// <param name="securityIdentifier">The security identifier.</param>
		public void DisableUser(string securityIdentifier)
		{
			logger.Trace("DisableUser ... entering");

			DirectoryEntry userEntry = null;
			try
			{
				userEntry = repository.UserStore.GetUser(securityIdentifier);
				var user = userEntry.ToDomain();
				// Writes only when the user is enabled now, so an already disabled user needs no
				// commit.
				if (!user.EnabledDalroTo)
				{
					return;
				}
				userEntry.SetSingleValue(ActiveDirectoryUserProperties.DalroTo, false);
				userEntry.CommitChanges();
			}
			finally
			{
				userEntry?.Dispose();
				logger.Trace("DisableUser ... leaving");
			}
		}

		/// <summary>
		/// Imports the users.
		/// </summary>
		/// <param name="userIds">The user ids.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <returns>List of CCS user operation results.</returns>
		private IEnumerable<CcsUserOperationResult> ImportUsers(string[] userIds, HttpResponseBase httpResponseBase)
		{
			logger.Trace("ImportUsers(2)...");

			// Imports with justActivate set to false.
			return ImportUsers(userIds, false, httpResponseBase);
		}

		/// <summary>
		/// Imports the users.
		/// </summary>
		/// <param name="userSids">The user Sids.</param>
		/// <param name="justActivate">if set to <c>true</c> user is only activated and not added.</param>
		/// <param name="httpResponseBase">The HTTP response base.</param>
		/// <returns>List of CCS user operation results.</returns>
		/// <exception cref="System.ArgumentNullException">userSids</exception>
		private IEnumerable<CcsUserOperationResult> ImportUsers(string[] userSids, bool justActivate, HttpResponseBase httpResponseBase)
		{
			logger.Trace("ImportUsers(3)...");

			// An empty batch throws, so callers must filter first; ImportGroup only passes
			// non-empty batches.
			if (userSids == null || userSids.Length == 0)
			{
				throw new ArgumentNullException("userSids");
			}

			var userOperationResultList = new List<CcsUserOperationResult>();
			// Clears staged template relations so that entries from an earlier batch are not
			// applied again.
			userGroupImportDict.Clear();

			foreach (var userSid in userSids)
			{
				var ccsUserOperationResult = new CcsUserOperationResult(userSid);

				// A disconnect marks each remaining user as failed instead of stopping, so the
				// result still holds one entry per SID.
				if (httpResponseBase != null && !httpResponseBase.IsClientConnected)
				{
					logger.Info("ImportUsers was cancelled by user.");

					ccsUserOperationResult.Success = false;
					ccsUserOperationResult.ErrorMessage = "Import was cancelled by user.";

					userOperationResultList.Add(ccsUserOperationResult);

					continue;
				}
				#region try
				try
				{
					logger.Info("Determine managed group of user.");

					ccsUserOperationResult.Success = true;
					logger.InfoFormat("Imported user '{0}'.", userSid);
				}
				catch (DirectoryServicesCOMException ex)
				{
					logger.ErrorFormat("Failed to import user '{0}'. Error: '{1}'.", userSid, ex.ExtendedErrorMessage);
					ccsUserOperationResult.Success = false;
					ccsUserOperationResult.ErrorMessage = ex.ExtendedErrorMessage;
				}
				catch (Exception ex)
				{
					logger.ErrorFormat("Failed to import user '{0}'. Error: '{1}'.", userSid, ex);
					ccsUserOperationResult.Success = false;
					ccsUserOperationResult.ErrorMessage = ex.Message;

				}
				#endregion

				userOperationResultList.Add(ccsUserOperationResult);
			}

			//apply group template to all users stated in the group dictionary.
			ApplyGroupTemplateUserRelations(userOperationResultList);

			return userOperationResultList;
		}

		/// <summary>
		/// Converts a DirectoryEntry object into a DirectoryEntryListModel object.
		/// </summary>
		/// <param name="userEntry">A directory entry object into a list model.</param>
		/// <param name="searchDisabled">true = search in disabled folder.</param>
		/// <param name="groupDict">The group dictionary.</param>
		/// <param name="managedGroupUsers">The managed group.</param>
		/// <returns>UserListModel object.</returns>
		private UserDomainModel GetUserListModelFromDirectoryEntry(DirectoryEntry userEntry, bool searchDisabled, Dictionary<string, GroupModel> groupDict, ManagedGroupUsers managedGroupUsers)
		{
			logger.Trace("GetUserListModelFromDirectoryEntry...");

			if (userEntry == null)
			{
				throw new ArgumentNullException("userEntry");
			}

			// Entries without a SID attribute give null; otherwise the stored user with that SID
			// is returned, or null when there is none.
			if (!userEntry.Properties.Contains(ActiveDirectoryUserProperties.SecurityIdentifier))
			{
				return null;
			}
			var securityIdentifier = ActiveDirectory.GetPropertyValueAsSid(userEntry, ActiveDirectoryUserProperties.SecurityIdentifier);
			var userDomainModel = GetUser(securityIdentifier);

			return userDomainModel;
		}

		/// <summary>
		/// Checks if user exists.
		/// </summary>
		/// <param name="securityIdentifier">Security identifier of the user.</param>
		/// <returns>True if user exists, otherwise false.</returns>
		private bool CheckIfUserExists(string securityIdentifier)
		{
			logger.Trace("CheckIfUserExists ... entering");

			// Matches by SID alone, whatever the deletion mark, unlike the public overload.
			var userFilter = $"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})(|({ActiveDirectoryUserProperties.SecurityIdentifier}={securityIdentifier.EscapeLdapSearchFilter()})))";
			var returnProperties = new[] { ActiveDirectoryUserProperties.SecurityIdentifier };
			try
			{
				var queryResult = repository.UserStore.GetUsers(userFilter, returnProperties);
				return queryResult.Any();
			}
			finally
			{
				logger.Trace("CheckIfUserExists ... leaving");
			}
		}

		/// <summary>
		/// Converts a DirectoryEntry object into a UsersAndGroupsDomainModel.
		/// </summary>
		/// <param name="entry">A directory entry object into a list model.</param>
		/// <param name="paramsFindAdObjects">Some required parameters for executing the method.</param>
		/// <param name="justUsers">if set to true, the method returns just a user.</param>
		/// <param name="multiTenancyConfig"></param>
		/// <returns>UsersAndGroupsDomainModel object.</returns>
		private UsersAndGroupsDomainModel GetAdUserAndGroupModelFromDirectoryEntry(DirectoryEntry entry, ParamsFindAdObjects paramsFindAdObjects, bool justUsers, MultiTenancyConfigModel multiTenancyConfig)
		{
			logger.Trace("GetAdUserAndGroupModelFromDirectoryEntry ... entering");

			UsersAndGroupsDomainModel userOrGroup = null;

			try
			{
				// Entries without a SID are dropped from the results.
				var id = ActiveDirectory.GetPropertyValueAsSid(entry, ActiveDirectoryUserProperties.SecurityIdentifier);
				if (string.IsNullOrEmpty(id))
				{
					logger.Error("Directory entry Sid was null or empty.");
					return null;
				}

				if (entry.SchemaClassName == "user")
				{
					// A user who is already stored gives null and is left out; only AD users not
					// yet imported are listed.
					if (GetUser(id) == null)
					{
						logger.Info("User is not a user in AD LDS.");

						var userPrincipal = GetUserPrincipalBySidEx(entry, id, multiTenancyConfig);
						userOrGroup = new UsersAndGroupsDomainModel();

						userOrGroup.IsUser = true;

						// The user values here are HTML-encoded, while the group branch below
						// stores Path and Name as they are.
						userOrGroup.Id = HttpUtility.HtmlEncode(id);

						if (!string.IsNullOrWhiteSpace(userPrincipal.EmailAddress))
						{
							userOrGroup.Email = HttpUtility.HtmlEncode(userPrincipal.EmailAddress);
						}

						// Logon name order: UPN, then the principal's LogonName, then the
						// sAMAccountName.
						if (string.IsNullOrWhiteSpace(userPrincipal.UserPrincipalName))
						{
							if (string.IsNullOrWhiteSpace(userPrincipal.LogonName))
							{
								userOrGroup.LogonName = HttpUtility.HtmlEncode(userPrincipal.SamAccountName);
							}
							else
							{
								userOrGroup.LogonName = HttpUtility.HtmlEncode(userPrincipal.LogonName);
							}
						}
						else
						{
							userOrGroup.LogonName = HttpUtility.HtmlEncode(userPrincipal.UserPrincipalName);
						}
						logger.Info($"Set LogonName to '{userOrGroup.LogonName}'.");

						// Display name order: AD display name, then sAMAccountName, then the logon
						// name, which is already encoded.
						if (string.IsNullOrEmpty(userPrincipal.DisplayName))
						{
							if (string.IsNullOrWhiteSpace(userPrincipal.SamAccountName))
							{
								userOrGroup.DisplayName = userOrGroup.LogonName;
							}
							else
							{
								userOrGroup.DisplayName = HttpUtility.HtmlEncode(userPrincipal.SamAccountName);
							}
						}
						else
						{
							userOrGroup.DisplayName = HttpUtility.HtmlEncode(userPrincipal.DisplayName);
						}

						logger.Info($"Set DisplayName to '{userOrGroup.DisplayName}'.");
					}
				}

				else if ((entry.SchemaClassName == "group") && (!justUsers))
				{
					// Groups are listed only when justUsers is false; ThreadFindAdUser passes true
					// and ExamineAdPath passes false.
					logger.Info("Directory entry is a group entry.");

					// In groups-only mode a group SID seen before, on an earlier path or entry,
					// gives null, so each group appears once.
					if (paramsFindAdObjects != null && paramsFindAdObjects.GroupsOnly)
					{
						logger.Info("Use group duplicate filter (parameter justGroups was true).");

						var sid = ActiveDirectory.GetPropertyValueAsSid(entry, ActiveDirectoryUserProperties.SecurityIdentifier);

						if (paramsFindAdObjects.GroupDuplicateFilter.Contains(sid))
						{
							return null;
						}

						paramsFindAdObjects.GroupDuplicateFilter.Add(sid);
					}

					userOrGroup = new UsersAndGroupsDomainModel();

					userOrGroup.IsUser = false;

					// Groups are identified by ADsPath, not SID; GetUserAndGroupList recurses into
					// Ids that contain /OU=.
					userOrGroup.Id = entry.Path;

					userOrGroup.DisplayName = ActiveDirectory.GetPropertyValueAsString(entry, ActiveDirectoryUsersAndGroupsProperties.Name);
				}
			}
			catch (COMException ex)
			{
				// Directory read errors are logged and the entry is skipped (null).
				logger.ErrorException(string.Empty, ex);
			}

			if (userOrGroup == null)
			{
				logger.Info("Directory entry will not be added to list.");
			}

			return userOrGroup;
		}

		#region PrivateMethods

		/// <summary>
		/// Sorts the user and group model list giving technology users higher priority than AD users (DisplayName as sorting  key).
		/// </summary>
		/// <param name="userAndGroupDomainModelDomainModelList">The DomainModel list which should be sorted.</param>
		/// <param name="offset">The list skip offset (will be disregarded if -1).</param>
		/// <param name="maxCount">The amount of elements to take in the list.</param>
		private static void SortUserAndGroupModelList(UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> userAndGroupDomainModelDomainModelList, int offset, int maxCount)
		{
			logger.Trace("SortUserAndGroupModelList...");

			// Sorts by DisplayName with the default comparer, then keeps up to maxCount entries
			// from the offset; a negative offset counts as 0.
			var tempList = userAndGroupDomainModelDomainModelList.UserAndGroupList.OrderBy(x => x.DisplayName).ToList();

			if (offset < 0)
			{
				offset = 0;
			}

			// Example: 1800 entries, offset 0 and maxCount 1500 give newCount 1800, so IsComplete
			// is cleared and entries 0–1499 are kept. Offset 1700 on the same list keeps the last
			// 100 and leaves IsComplete as it was.
			var newCount = tempList.Count - offset;

			if (newCount > maxCount)
			{
				userAndGroupDomainModelDomainModelList.IsComplete = false;
			}

			newCount = Math.Min(newCount, maxCount);

			if (newCount > 0)
			{
				userAndGroupDomainModelDomainModelList.Set(tempList.GetRange(offset, newCount));
			}
			else
			{
				userAndGroupDomainModelDomainModelList = new UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel>();
				userAndGroupDomainModelDomainModelList.IsComplete = true;
			}
		}

		/// <summary>
		/// Thread method for finding AD users.
		/// </summary>
		/// <param name="paramObject">
		/// Object that contains all required parameters.
		/// </param>
		private void ThreadFindAdUser(object paramObject)
		{
			try
			{
				logger.Trace("Thread_FindADUser...");

				var param = (ParamsFindAdObjects)paramObject;

				// Runs on FindAdUser's worker thread; every result is written into the shared
				// parameter object.
				var domains = GetDomains(param.MultiTenancyConfig);
				var domainModels = domains as DomainModel[] ?? domains.ToArray();
				logger.InfoFormat("AD search domain count: {0}", domainModels.Length);

				foreach (var domain in domainModels)
				{
					// Domains with a bad status are skipped.
					if (domain.StatusOk == false)
					{
						continue;
					}
					logger.InfoFormat("Search in domain '{0}'.", domain.Name);

					var connectionFlags = AdUtilsFlagsManager.GetAdConnectionFlags().GetValueOrDefault(AuthenticationTypes.Secure);

					using (var domainEntry = new DirectoryEntry(domain.Path, null, null, connectionFlags))
					{
						logger.Info("Created search domain root entry.");

						using (var searcherUsers = new DirectorySearcher(domainEntry))
						{
							logger.Info("Created directory searcher.");

							// Builds (&(objectClass=User)(|...)) with one escaped clause for each
							// non-empty field; UPN and email give
							// (&(objectClass=User)(|(upn=x)(mail=y))). The logon name is matched
							// against sAMAccountName.
							searcherUsers.Filter = "(&(objectClass=User)(|";
							if (!string.IsNullOrEmpty(param.SearchModel.UserPrincipalName))
							{
								searcherUsers.Filter += "(" + ActiveDirectoryUserProperties.UserPrincipalName + "=" + param.SearchModel.UserPrincipalName.EscapeLdapSearchFilter() + ")";
							}
							if (!string.IsNullOrEmpty(param.SearchModel.EMailAddress))
							{
								searcherUsers.Filter += "(mail=" + param.SearchModel.EMailAddress.EscapeLdapSearchFilter() + ")";
							}
							if (!string.IsNullOrEmpty(param.SearchModel.DisplayName))
							{
								searcherUsers.Filter += "(" + ActiveDirectoryUserProperties.DisplayName + "=" + param.SearchModel.DisplayName.EscapeLdapSearchFilter() + ")";
							}
							if (!string.IsNullOrEmpty(param.SearchModel.LogOnName))
							{
								searcherUsers.Filter += "(" + ActiveDirectoryUserProperties.SamAccountName + "=" + param.SearchModel.LogOnName.EscapeLdapSearchFilter() + ")";
							}
							searcherUsers.Filter += "))";
							searcherUsers.PageSize = 1000;

							logger.InfoFormat("Search for user with filter '{0}' in path '{1}'.", searcherUsers.Filter, domainEntry.Path);
							WindowsImpersonationContext identity = null;
							try
							{
								// The search runs as the caller's session and is reverted in
								// finally.
								identity = UserImpersonation.ImpersonateAsLogedOnUser(param.MultiTenancyConfig.SessionHandle);
								using (var searchResultCollection = searcherUsers.FindAll())
								{
									logger.InfoFormat("{0} user(s) found.", searchResultCollection.Count);

									foreach (SearchResult searchResult in searchResultCollection)
									{
										// Stops once the list reaches MaxUserCount across all
										// domains. TotalCount is set to this domain's hit count,
										// IsComplete is cleared, and the remaining domains are not
										// searched.
										if (param.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count >= param.MaxUserCount)
										{
											logger.Info("Reached limit of result entries. Abort.");

											param.UserAndGroupDomainModelDomainModelList.TotalCount = searchResultCollection.Count;

											logger.InfoFormat("{0} user(s) added.", param.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count);

											param.UserAndGroupDomainModelDomainModelList.IsComplete = false;

											return;
										}

										using (var searchResultEntry = searchResult.GetDirectoryEntry())
										{
											// justUsers is true, so groups are never added; users
											// already stored come back null and are skipped.
											var userOrGroup = GetAdUserAndGroupModelFromDirectoryEntry(searchResultEntry, param, true, param.MultiTenancyConfig);

											if (userOrGroup != null)
											{
												param.UserAndGroupDomainModelDomainModelList.Add(userOrGroup);
											}
										}
									}
								}
							}
							finally
							{
								UserImpersonation.UnImpersonate(identity);
							}
							logger.InfoFormat("{0} user(s) added.", param.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count);

							// After each domain that was read in full, TotalCount becomes the list
							// size so far and IsComplete is set to true.
							param.UserAndGroupDomainModelDomainModelList.TotalCount = param.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count;
							param.UserAndGroupDomainModelDomainModelList.IsComplete = true;
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// An abort from FindAdUser ends up here and ends the thread quietly; any other
				// error is logged, and the list keeps whatever was added.
				logger.Info("Find ad user thread aborted.");
			}
			catch (Exception ex)
			{
				logger.ErrorException(string.Empty, ex);
			}
		}

		/// <summary>
		/// Assigns a group template to all users of a list.
		/// </summary>
		/// <param name="template">The group template to assign.</param>
		/// <param name="userUpNs">A list of user UPNs that will be assigned to the new template.</param>
		/// <param name="deleteSession">A flag controlling whether to delete the template's session or not.</param>
		private void ApplyGroupTemplateToUsers(GroupTemplateModel template, List<string> userUpNs, bool deleteSession)
		{
			logger.Trace("ApplyGroupTemplateToUsers(1)...");

			// Forwards with every assignment type selected (SetAll).
			ApplyGroupTemplateToUsers(template, userUpNs, new GroupTemplateAssignmentTypes { SetAll = true }, deleteSession);
		}

		/// <summary>
		/// Assigns a group template to all users of a list.
		/// </summary>
		/// <param name="template">The group template to assign.</param>
		/// <param name="userSids">A list of user sids that will be assigned to the new template.</param>
		/// <param name="assignmentTypes">A bit mask containing the choice of group template assign options.</param>
		/// <param name="deleteSession">A flag controlling whether to delete the template's session or not.</param>
		private void ApplyGroupTemplateToUsers(GroupTemplateModel template, List<string> userSids,
			GroupTemplateAssignmentTypes assignmentTypes, bool deleteSession)
		{
			logger.Trace("ApplyGroupTemplateToUsers(2)...");

			// A null template or user list throws; an empty list is only logged.
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}

			if (userSids == null)
			{
				throw new ArgumentNullException("userSids");
			}

			logger.InfoFormat("Template: '{0}'", template);
			logger.InfoFormat("User count: {0}", userSids.Count);

			if (userSids.Count == 0)
			{
				logger.Info("No users in group.");
			}
		}

		/// <summary>
		/// Method to apply all GroupTemplate - User relations, currently staged in the userGroupImportDict.
		/// </summary>
		/// <param name="ccsUserOperationResultList">The CCS user operation result list.</param>
		private void ApplyGroupTemplateUserRelations(List<CcsUserOperationResult> ccsUserOperationResultList)
		{
			logger.Trace("ApplyGroupTemplateUserRelations...");

			// Each staged template is applied to its users. A failure sets
			// ApplyGroupTemplateFailed on each listed user's result, matched by UPN, and the next
			// template is still processed.
			foreach (var pairKey in userGroupImportDict.Keys)
			{
				var groupUserRelation = userGroupImportDict[pairKey];

				try
				{
					logger.InfoFormat("Apply group template '{0}' to {1} user(s).", groupUserRelation.Key.Name,
						groupUserRelation.Value.Count);
					ApplyGroupTemplateToUsers(groupUserRelation.Key, groupUserRelation.Value, false);
				}
				catch (Exception ex)
				{
					logger.ErrorFormat("Couldn't enroll group template '{0}' successfuly.", groupUserRelation.Key.Name);
					logger.ErrorException(string.Empty, ex);
					logger.Info("Set user warning messages.");

					foreach (var userUpn in groupUserRelation.Value)
					{
						ccsUserOperationResultList.FirstOrDefault(b => b.UserPrincipalName.Equals(userUpn)).ApplyGroupTemplateFailed =
							true;
					}
				}
			}

			// Cleared so that the next batch starts empty.
			userGroupImportDict.Clear();
		}

		/// <summary>
		/// Deletes the permanently users marked for removal.
		/// </summary>
		/// <returns>
		/// List of userdomainmodels.
		/// </returns>
		private List<UserDomainModel> DeleteUsersMarkedForRemoval()
		{
			logger.Trace("DeleteUsersMarkedForRemoval ... entering");

			var users = new List<UserDomainModel>();

			// The cutoff is 28 days before the current UTC time.
			var dateTime = DateTime.UtcNow;
			dateTime = dateTime.AddDays(-28);

			logger.Info(string.Format("Delete all user marked for deletion, that where enabled before '{0}'", dateTime));

			var userFilter = $"(&(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})({ActiveDirectoryUserProperties.IsMarkedForDeletion}=TRUE))";
			var detail = new[] { ActiveDirectoryUserProperties.DalroToTime };

			try
			{
				var queryResult = repository.UserStore.GetUsers(userFilter, detail);

				foreach (var user in queryResult.Select(x => x.ToDomain()))
				{
					// A user enabled 5 days ago is kept; one enabled 40 days ago is deleted. A
					// user with no enable time (MinValue) is deleted regardless of age.
					if (user.EnabledTime != DateTime.MinValue)
					{
						logger.Info(string.Format("tpUserEnabledTime: '{0}'", user.EnabledTime));
						if (dateTime.CompareTo(user.EnabledTime) <= 0)
						{
							continue;
						}
					}
					// Users are deleted one at a time; an exception stops the loop, and the users
					// already deleted are not returned.
					repository.UserStore.DeleteUser(user.SecurityIdentifier);
					users.Add(user);
				}
				return users;
			}
			finally
			{
				logger.Trace("DeleteUsersMarkedForRemoval ... leaving");
			}
		}

		/// <summary>
		/// Examines the specific AD path and returns its result.
		/// </summary>
		/// <param name="paramsFindAdObjects">Some required parameters for executing the method.</param>
		/// <param name="cancellationToken">Cancellation token to determine if the request has been cancelled.</param>
		/// <returns>Collection of UsersAndGroupsDomainModel.</returns>
		private ParamsFindAdObjects ExamineAdPathUser(ParamsFindAdObjects paramsFindAdObjects, CancellationToken cancellationToken)
		{
			logger.Trace("ExamineAdPath ... entering");
			WindowsImpersonationContext identity = null;
			try
			{
				// The whole search runs as the caller's session; it is reverted in finally.
				identity = UserImpersonation.ImpersonateAsLogedOnUser(paramsFindAdObjects.MultiTenancyConfig.SessionHandle);

				var connectionFlags = AdUtilsFlagsManager.GetAdConnectionFlags().GetValueOrDefault(AuthenticationTypes.Secure);

				using (var distinguishedNameEntry = new DirectoryEntry(paramsFindAdObjects.AdFolderPath, null, null, connectionFlags))
				{
					logger.Info($"Initialized AD folder root entry with path '{paramsFindAdObjects.AdFolderPath}'.");

					using (var searcher = new DirectorySearcher(distinguishedNameEntry))
					{
						// Returns the parameters unchanged when the request was already cancelled.
						if (cancellationToken.IsCancellationRequested)
						{
							return paramsFindAdObjects;
						}

						logger.Info("Initialized directory searcher on root entry.");

						// Without groups-only mode the filter is
						// (|(objectClass=user)(objectClass=Group)); in groups-only mode the prefix
						// is empty, leaving ((objectClass=Group)).
						var users = $"|(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})";

						if (paramsFindAdObjects.GroupsOnly)
						{
							users = string.Empty;
						}

						searcher.Filter = $"({users}(objectClass=Group))";

						if (!string.IsNullOrWhiteSpace(paramsFindAdObjects.Filter))
						{
							// An 'offset:N' filter sets the paging offset and keeps the LDAP
							// filter. Any other text becomes a name substring match
							// (&(...)(name=*text*)) with offset 0.
							paramsFindAdObjects.Offset = GetOffsetFromFilter(paramsFindAdObjects.Filter);

							if (paramsFindAdObjects.Offset < 0)
							{
								searcher.Filter = $"(&({users}(objectClass=Group))(name=*{paramsFindAdObjects.Filter.EscapeLdapSearchFilter()}*))";
								paramsFindAdObjects.Offset = 0;
							}
						}

						logger.Info($"Searcher filter is '{searcher.Filter}'.");

						searcher.PageSize = 1000;

						if (!paramsFindAdObjects.SearchInSubFolder)
						{
							// The DirectorySearcher default is a subtree search; OneLevel limits
							// it to direct children.
							searcher.SearchScope = SearchScope.OneLevel;
						}

						logger.Info($"Search scope is '{searcher.SearchScope}'.");

						var res = searcher.FindAll();
						var listRes = new List<SearchResult>();
						foreach (SearchResult r in res)
						{
							listRes.Add(r);
						}
						// Loads all stored users into getImportedUsers and removes the AD results
						// whose objectSid matches one of them, so only objects not yet imported
						// remain.
						getImportedUsers = GetUsers().ToList();
						foreach (var useractivedirectory in getImportedUsers)
						{
							var removeSearch = listRes.Find(x => new SecurityIdentifier((byte[])x.Properties["objectSid"][0], 0).ToString() == useractivedirectory.SecurityIdentifier);
							listRes.Remove(removeSearch);
						}
						if (listRes.Count > 0)
						{
							logger.Info($"Found {listRes.Count} users and groups in OU '{paramsFindAdObjects.AdFolderPath}'");
						  
							for (var i = 0; i < listRes.Count; i++)
							{
								// With offset 0, the search stops once the list holds 1500 entries
								// and is marked incomplete.
								if (paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count >= maxAduserSingleSearchCount && paramsFindAdObjects.Offset == 0)
								{
									paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.IsComplete = false;
									logger.Info("Reached limit of result entries. Abort.");
									break;
								}
								foreach (var result in listRes)
								{
									// Cancellation is checked before each result is converted.
									if (cancellationToken.IsCancellationRequested)
									{
										return paramsFindAdObjects;
									}

									var ccs = new UsersAndGroupsDomainModel();
									// Each result becomes a user entry keyed by its string SID,
									// with an HTML-encoded name, a logon name (UPN, otherwise
									// sAMAccountName) and the email when present.
									var securityIdentifier =  new SecurityIdentifier((byte[])result.Properties["objectSid"][0], 0).ToString();

									ccs.IsUser = true;
									ccs.Id = securityIdentifier;
									ccs.DisplayName = HttpUtility.HtmlEncode(result.Properties["name"][0].ToString());
									if (!result.Properties.Contains("userprincipalName"))
									{
										if (!result.Properties.Contains("sAMAccountName"))
										{
											ccs.LogonName = HttpUtility.HtmlEncode(result.Properties["userprincipalName"][0].ToString());
										}
										else
										{
											ccs.LogonName = HttpUtility.HtmlEncode(result.Properties["sAMAccountName"][0].ToString());
										}
									}
									else
									{
										ccs.LogonName = HttpUtility.HtmlEncode(result.Properties["userprincipalName"][0].ToString());
									}

									if (result.Properties.Contains("mail"))
									{
										ccs.Email = HttpUtility.HtmlEncode(result.Properties["mail"][0].ToString());
									}

									if (ccs != null)
									{
										paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.Add(ccs);
									}
								}
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// An abort ends the search quietly; other errors are logged, and the partial list
				// is returned.
				logger.Warn("AD path examination thread aborted.");
			}
			catch (Exception ex)
			{
				logger.ErrorException(string.Empty, ex);
			}
			finally
			{
				UserImpersonation.UnImpersonate(identity);
				logger.Trace("ExamineAdPath ... leaving");
			}

			return paramsFindAdObjects;
		}
		/// <summary>
		/// Examines the specific AD path and returns its result.
		/// </summary>
		/// <param name="paramsFindAdObjects">Some required parameters for executing the method.</param>
		/// <param name="cancellationToken">Cancellation token to determine if the request has been cancelled.</param>
		/// <returns>Collection of UsersAndGroupsDomainModel.</returns>
		private ParamsFindAdObjects ExamineAdPath(ParamsFindAdObjects paramsFindAdObjects, CancellationToken cancellationToken)
		{
			logger.Trace("ExamineAdPath ... entering");
			WindowsImpersonationContext identity = null;
			try
			{
				// Same impersonation, filter and scope setup as ExamineAdPathUser, but the results
				// are converted through GetAdUserAndGroupModelFromDirectoryEntry.
				identity = UserImpersonation.ImpersonateAsLogedOnUser(paramsFindAdObjects.MultiTenancyConfig.SessionHandle);

				var connectionFlags = AdUtilsFlagsManager.GetAdConnectionFlags().GetValueOrDefault(AuthenticationTypes.Secure);

				using (var distinguishedNameEntry = new DirectoryEntry(paramsFindAdObjects.AdFolderPath, null, null, connectionFlags))
				{
					logger.Info($"Initialized AD folder root entry with path '{paramsFindAdObjects.AdFolderPath}'.");

					using (var searcher = new DirectorySearcher(distinguishedNameEntry))
					{
						if (cancellationToken.IsCancellationRequested)
						{
							return paramsFindAdObjects;
						}

						logger.Info("Initialized directory searcher on root entry.");

						var users = $"|(objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass})";

						if (paramsFindAdObjects.GroupsOnly)
						{
							users = string.Empty;
						}

						searcher.Filter = $"({users}(objectClass=Group))";

						if (!string.IsNullOrWhiteSpace(paramsFindAdObjects.Filter))
						{
							// An 'offset:N' token keeps the type filter; any other text becomes a
							// name substring filter with offset 0.
							paramsFindAdObjects.Offset = GetOffsetFromFilter(paramsFindAdObjects.Filter);

							if (paramsFindAdObjects.Offset < 0)
							{
								searcher.Filter = $"(&({users}(objectClass=Group))(name=*{paramsFindAdObjects.Filter.EscapeLdapSearchFilter()}*))";
								paramsFindAdObjects.Offset = 0;
							}
						}

						logger.Info($"Searcher filter is '{searcher.Filter}'.");

						searcher.PageSize = 1000;

						if (!paramsFindAdObjects.SearchInSubFolder)
						{
							searcher.SearchScope = SearchScope.OneLevel;
						}

						logger.Info($"Search scope is '{searcher.SearchScope}'.");

						// Results are read by index so that the limit and cancellation can be
						// checked before each DirectoryEntry is opened.
						using (var searchResultCollection = searcher.FindAll())
						{
							if (searchResultCollection.Count > 0)
							{
								logger.Info($"Found {searchResultCollection.Count} users and groups in OU '{paramsFindAdObjects.AdFolderPath}'");

								for (var i = 0; i < searchResultCollection.Count; i++)
								{
									// With offset 0, the search stops once the combined list
									// across paths holds 1500 entries. An offset of -1 (no filter)
									// or a positive one disables the limit, so the sort can skip
									// ahead.
									if (paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count >= maxAduserSingleSearchCount && paramsFindAdObjects.Offset == 0)
									{
										paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.IsComplete = false;
										logger.Info("Reached limit of result entries. Abort.");
										break;
									}
									using (var searchResultEntry = searchResultCollection[i].GetDirectoryEntry())
									{
										if (cancellationToken.IsCancellationRequested)
										{
											return paramsFindAdObjects;
										}

										var userOrGroup = GetAdUserAndGroupModelFromDirectoryEntry(searchResultEntry, paramsFindAdObjects, false, paramsFindAdObjects.MultiTenancyConfig);

										if (userOrGroup != null)
										{
											paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.Add(userOrGroup);
										}
									}
								}
								// TotalCount is the combined list size after this path, not only
								// this path's hits.
								paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.TotalCount = paramsFindAdObjects.UserAndGroupDomainModelDomainModelList.UserAndGroupList.Count;
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// Aborts and other errors are caught here, so the caller always gets the parameter
				// object back with whatever was added.
				logger.Warn("AD path examination thread aborted.");
			}
			catch (Exception ex)
			{
				logger.ErrorException(string.Empty, ex);
			}
			finally
			{
				UserImpersonation.UnImpersonate(identity);
				logger.Trace("ExamineAdPath ... leaving");
			}

			return paramsFindAdObjects;
		}

		/// <summary>
		/// Gets the users via the specified request information. OU Aware!
		/// </summary>
		/// <param name="parameter">Object that contains all required parameters.</param>
		private void GetUsersThreaded(object parameter)
		{
			logger.Trace("GetUsersThreaded ... entering");
			try
			{

				// A parameter of the wrong type throws. An abort is caught and logged, and Results
				// then stays unset.
				if (!(parameter is ParamsGetUsers paramsGetUsers))
				{
					throw new Exception("Could not cast ParamsGetUsers.");
				}

				// Always reads enabled and disabled users alike (searchDisabled false).
				paramsGetUsers.Results = GetUsersFromAdam(paramsGetUsers, false);
			}
			catch (ThreadAbortException)
			{
				logger.Info("Thread aborted.");
			}
			finally
			{
				logger.Trace("GetUsersThreaded ... leaving");
			}
		}

		/// <summary>
		/// Gets the users via the specified request information and sync the email addresses. OU Aware!
		/// </summary>
		/// <param name="parameter">Object that contains all required parameters.</param>
		private void GetUsersThreadedAndSyncEmails(object parameter)
		{
			logger.Trace("GetUsersThreaded ... entering");
			try
			{
				if (!(parameter is ParamsGetUsers paramsGetUsers))
				{
					throw new Exception("Could not cast ParamsGetUsers.");
				}

				paramsGetUsers.Results = GetUsersFromAdam(paramsGetUsers, false);

				var users = paramsGetUsers.Results.Data.ToList<UserDomainModel>();
				var domains = paramsGetUsers.Domains.ToList<DomainModel>();

				// The loop leaves domain set to the last domain's name, so only that domain is
				// searched for email addresses.
				var domain = "";
				foreach (var d in domains)
				{
					domain = d.Name;
				}

				using (var contextDomainController = new PrincipalContext(ContextType.Domain, domain))
				{
					using (var principalSearcher = new PrincipalSearcher(new UserPrincipal(contextDomainController)))
					{
						// Every AD user in that domain is compared with every page user by SID
						// string; a match takes the AD email, even when it is null.
						foreach (UserPrincipal userPrincipal in principalSearcher.FindAll())
						{
							foreach (var user in users)
							{
								if (user.SecurityIdentifier == userPrincipal.Sid.ToString())
								{
									user.EmailAddress = userPrincipal.EmailAddress;
								}
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				logger.Info("Thread aborted.");
			}
			finally
			{
				logger.Trace("GetUsersThreaded ... leaving");
			}
		}

		/// <summary>
		/// Gets the users via the specified request information. OU Aware!
		/// </summary>
		/// <param name="searchDisabled">Defines whether just active or deactivated users should be retrieved.</param>
		/// <param name="paramsGetUsers">Object that contains all required parameters.</param>
		/// <returns>Collection of UserDomainModel.</returns>
		private PagedDataModel<UserDomainModel> GetUsersFromAdam(ParamsGetUsers paramsGetUsers, bool searchDisabled)
		{
			logger.Trace("GetUsersFromAdam ... entering");
			try
			{
				IList<string> userIds = new List<string>();

				// An AD filter takes precedence over a group name. When either one yields no SIDs,
				// an empty page is returned; with neither set the SID list stays empty, which
				// means no restriction.
				if (!string.IsNullOrWhiteSpace(paramsGetUsers.Filter.AdFilter))
				{
					userIds = GetUserIdsFromAd(paramsGetUsers.Filter.AdFilter, paramsGetUsers.Domains, paramsGetUsers.MultiTenancyConfig);

					if (userIds.Count == 0)
					{
						return new PagedDataModel<UserDomainModel>();
					}
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(paramsGetUsers.Filter.GroupName))
					{
						userIds = GetUserIdsFromAdByGroupName(paramsGetUsers.Filter.GroupName, paramsGetUsers.Domains,
							paramsGetUsers.MultiTenancyConfig);

						if (userIds.Count == 0)
						{
							return new PagedDataModel<UserDomainModel>();
						}
					}
				}

				return GetUsersFromAdam(paramsGetUsers.PageIndex, paramsGetUsers.ItemsPerPage, paramsGetUsers.Filter,
					searchDisabled, userIds, paramsGetUsers.Domains, paramsGetUsers.MultiTenancyConfig,
					paramsGetUsers.CancellationToken);
			}
			finally
			{
				logger.Trace("GetUsersFromAdam ... leaving");
			}
		}

        /// <summary>
        /// Gets the users via domain sid list.
        /// </summary>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="itemsPerPage">The items per page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="searchDisabled">if set to <c>true</c> disabled users will be retrieved.</param>
        /// <param name="requestedUserIds">The requested user ids.</param>
        /// <param name="domains">The domains.</param>
        /// <param name="multiTenancyConfig"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Collection of UserDomainModel.</returns>
        private PagedDataModel<UserDomainModel> GetUsersFromAdam(int pageIndex, int itemsPerPage, UserFilterModel filter, bool searchDisabled, IList<string> requestedUserIds, IEnumerable<DomainModel> domains, MultiTenancyConfigModel multiTenancyConfig, CancellationToken cancellationToken)
        {
            logger.Trace("GetUsersFromAdam ... entering");

            var pagedData = new PagedDataModel<UserDomainModel>();
            var filteredUsers = new List<UserDomainModel>();

            pagedData.Data = filteredUsers;

            WindowsImpersonationContext identity = null;
            try
            {
                identity = UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

                // Reads the stored users that match the store-side filter, as the caller's
                // session.
                var searchResultCollection = repository.UserStore.GetUsersCollection(filter.AdamFilter);

                if (searchResultCollection == null || searchResultCollection.Count == 0)
                {
                    return pagedData;
                }

                var domainArray = domains as DomainModel[] ?? domains.ToArray();

                // Results are copied into an array and the collection is disposed before the
                // parallel pass, which then works only on SearchResult objects.
                var tmpSearchResultArray = new SearchResult[searchResultCollection.Count];
                searchResultCollection.CopyTo(tmpSearchResultArray, 0);

                searchResultCollection?.Dispose();

                searchResultCollection = null;

                var ids = new ConcurrentDictionary<string, UserDomainModel>();
                // TaskScheduler.FromCurrentSynchronizationContext throws when there is no context,
                // so one is installed; the base SynchronizationContext posts work to the thread
                // pool.
                if (SynchronizationContext.Current == null)
                    SynchronizationContext.SetSynchronizationContext(
                        new SynchronizationContext());

                Parallel.ForEach(tmpSearchResultArray, new ParallelOptions
                {
                    TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                }, searchResult =>
                {
                    using (var entry = searchResult.GetDirectoryEntry())
                    {
                        var user = entry.ToDomain();

                        // The ConcurrentDictionary keeps the first entry per SID, and duplicates
                        // are ignored.
                        if (!ids.ContainsKey(user.SecurityIdentifier))
                        {
                            ids.TryAdd(user.SecurityIdentifier, user);
                        }
                        entry.Dispose();
                    }
                });

                // requestIds is only filled at method insert and update user settings
                if (requestedUserIds.Any())
                {
                    // Keeps only SIDs from the AD filter or group preselection;
                    // ConcurrentDictionary allows removal while it is being enumerated.
                    var tempIds = ids;

                    Parallel.ForEach(tempIds, new ParallelOptions
                    {
                        TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                    }, keyValuePair =>
                    {
                        if (!requestedUserIds.Contains(keyValuePair.Key))
                        {
                            ids.TryRemove(keyValuePair.Key, out var removeUser);
                        }
                    });
                }

                // Finds a healthy domain by name or domain SID, then keeps users whose SID starts
                // with that SID plus '-'; domain S-1-5-21-1-2-3 keeps S-1-5-21-1-2-3-1105. Without
                // a matching domain the list becomes empty.
                if (!string.IsNullOrWhiteSpace(filter.DomainFilter))
                {
                    var tempIds = new ConcurrentDictionary<string, UserDomainModel>();

                    DomainModel tmpDomain = null;
                    foreach (var domain in domainArray)
                    {
                        if (domain.StatusOk)
                        {
                            if (domain.Name.EqualsToLower(filter.DomainFilter))
                            {
                                tmpDomain = domain;
                                break;
                            }
                            if (domain.SecurityIdentifier.EqualsToLower(filter.DomainFilter))
                            {
                                tmpDomain = domain;
                                break;
                            }
                        }
                    }

                    if (tmpDomain != null)
                    {
                        Parallel.ForEach(ids, new ParallelOptions
                        {
                            TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                        }, keyValuePair =>
                        {
                            if (keyValuePair.Key.StartsWith(tmpDomain.SecurityIdentifier + "-"))
                            {
                                tempIds.TryAdd(keyValuePair.Key, keyValuePair.Value);
                            }
                        });
                    }

                    ids = tempIds;
                }

                if (multiTenancyConfig.IsMultiTenancy)
                {
                    // The result keeps only users whose SID starts with the SID of a healthy
                    // domain in the list, plus '-'.
                    var tempIds = new ConcurrentDictionary<string, UserDomainModel>();

                    var idsTmp = ids;

                    Parallel.ForEach(idsTmp, new ParallelOptions
                    {
                        TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                    }, keyValuePair =>
                    {
                        if (!requestedUserIds.Contains(keyValuePair.Key))
                        {
                            idsTmp.TryRemove(keyValuePair.Key, out var removeUser);
                        }

                        foreach (var domain in domainArray)
                        {
                            if (domain.StatusOk && !string.IsNullOrWhiteSpace(domain.SecurityIdentifier) && keyValuePair.Key.StartsWith(domain.SecurityIdentifier + "-"))
                            {
                                tempIds.TryAdd(keyValuePair.Key, keyValuePair.Value);
                            }
                        }
                    });

                    ids = tempIds;
                }

                pagedData.PageIndex = pageIndex;

                // pageIndex is 1-based and toIndex is capped at the total: with 120 users and 50
                // per page, page 3 covers indices 100–119 (count 20).
                var toIndex = pagedData.PageIndex * itemsPerPage;

                if (toIndex > ids.Count)
                {
                    toIndex = ids.Count;
                }

                var managedGroupDictionary = new Dictionary<string, GroupModel>();

                var fromIndex = (pagedData.PageIndex - 1) * itemsPerPage;
                var count = toIndex - fromIndex;

                if (count > 0)
                {
                    // Users are sorted by display name before slicing, so each page is an
                    // alphabetical window; ThreadedGet processes only that page's users.
                    var userIds = ids.Values.ToList().OrderBy(o => o.DisplayName).ToList().GetRange(fromIndex, count).ToArray();

                    var onGetUsers = new ThreadedGet(this, searchDisabled, managedGroupDictionary);
                    filteredUsers =
                        onGetUsers.Start(userIds, multiTenancyConfig, domainArray, cancellationToken).ToList();

                    // A preselected SID list also filters the users that ThreadedGet returns.
                    if (requestedUserIds.Any())
                    {
                        filteredUsers = filteredUsers
                            .Where(x => requestedUserIds.Contains(x.SecurityIdentifier)).ToList();
                    }

                    pagedData.Data = filteredUsers.OrderBy(o => o.DisplayName);
                }
                // Totals refer to the filtered SID set. With searchDisabled the page count comes
                // only from this page's returned users: 30 users at 50 per page give 1.
                pagedData.TotalCount = ids.Values.Count;
                pagedData.PagesCount = Convert.ToInt32(Math.Ceiling((double)ids.Values.Count / itemsPerPage));

                if (searchDisabled == true)
                {
                    pagedData.PagesCount = Convert.ToInt32(Math.Ceiling((double)filteredUsers.Count / itemsPerPage));
                }

                return pagedData;
            }
            finally
            {
                UserImpersonation.UnImpersonate(identity);
                logger.Trace("GetUsersFromAdam ... leaving");
            }
        }

        /// <summary>
        /// Gets the user ids from ad by group name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="domains">The domain sids.</param>
        /// <param name="multiTenancyConfig"></param>
        /// <param name="groupSid"></param>
        /// <returns>List of user ids.</returns>
        private IList<string> GetUserIdsFromAdByGroupName(string groupName,
            IEnumerable<DomainModel> domains,
            MultiTenancyConfigModel multiTenancyConfig, string groupSid = null)
        {
            logger.Trace("GetUserIdsFromAdByGroupName...");

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException("groupName");
            }

            var userIds = new List<string>();

            WindowsImpersonationContext identity = null;
            try
            {
                identity = UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

                // Each healthy domain gets its own PrincipalContext; a group SID, when given, is
                // used before the name.
                foreach (var domain in domains)
                {
                    if (domain.StatusOk)
                    {
                        using (var contextDomainController = new PrincipalContext(ContextType.Domain, domain.Name))
                        {
                            logger.InfoFormat("Search for group '{0}' in domain '{1}'.", groupName, domain.Name);

                            GroupPrincipal group = null;

                            var principals = new List<Principal>();
                            try
                            {
                                if (!string.IsNullOrEmpty(groupSid))
                                {
                                    group = GroupPrincipal.FindByIdentity(contextDomainController, IdentityType.Sid, groupSid);

                                    logger.InfoFormat("Get members of group '{0}' in domain '{1}'.", groupName, domain.Name);

                                    principals.AddRange(group.GetMembers(true).ToList());
                                }

                                // The name search lists every group in the domain and takes each
                                // one whose name contains groupName, ignoring case: 'sales'
                                // matches Sales-EU and PreSales. Members are collected recursively
                                // with GetMembers(true).
                                if (!string.IsNullOrEmpty(groupName) && group == null)
                                {
                                    var searcher = new PrincipalSearcher(new GroupPrincipal(contextDomainController, "*"));

                                    var result = searcher.FindAll();

                                    foreach (var r in result)
                                    {
                                        if (r.Name.IndexOf(groupName, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            group = GroupPrincipal.FindByIdentity(contextDomainController, IdentityType.Name, r.Name);

                                            if (group != null)
                                            {
                                                principals.AddRange(group.GetMembers(true).ToList());
                                            }
                                        }
                                    }
                                }

                                // group holds the last match, so null means nothing matched in
                                // this domain.
                                if (group == null)
                                {
                                    continue;
                                }

                                logger.InfoFormat("Process principals of group '{0}' in domain '{1}'.", groupName, domain.Name);

                                #region loop over users
                                foreach (var principal in principals)
                                {

                                    try
                                    {
                                        var sid = principal.Sid.ToString();

                                        if (string.IsNullOrEmpty(sid))
                                        {
                                            continue;
                                        }

                                        // SIDs stay unique across groups and domains.
                                        if (userIds.Contains(sid))
                                        {
                                            continue;
                                        }

                                        userIds.Add(sid);
                                    }
                                    catch (PrincipalOperationException exc)
                                    {
                                        // A member whose lookup fails with a message ending in '
                                        // 1332.' is skipped; other principal errors propagate.
                                        if (exc.Message.EndsWith(" 1332."))
                                        {
                                            continue;
                                        }
                                        throw;
                                    }
                                }
                                #endregion
                            }
                            catch (COMException)
                            {
                                // A COM error skips just this domain.
                                continue;
                            }
                            finally
                            {
                                group?.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                UserImpersonation.UnImpersonate(identity);
            }

            return userIds;
        }

        /// <summary>
        /// Gets the user ids from ad.
        /// </summary>
        /// <param name="adFilter">The ad filter.</param>
        /// <param name="domains">The domain sids.</param>
        /// <param name="multiTenancyConfig"></param>
        /// <returns>List of user ids.</returns>
        private IList<string> GetUserIdsFromAd(string adFilter, IEnumerable<DomainModel> domains, MultiTenancyConfigModel multiTenancyConfig)
        {
            logger.Trace("GetUserIdsFromAd ... entering");

            if (string.IsNullOrEmpty(adFilter))
            {
                throw new ArgumentNullException("adFilter");
            }

            var userIds = new List<string>();
            var ouList = new List<string>();

            WindowsImpersonationContext identity = null;
            var connectionFlags = AdUtilsFlagsManager.GetAdConnectionFlags().GetValueOrDefault(AuthenticationTypes.Secure);
            try
            {
                identity = UserImpersonation.ImpersonateAsLogedOnUser(multiTenancyConfig.SessionHandle);

                // First pass: adFilter runs against each healthy domain, and the unique ADsPaths
                // of the hits are collected as search roots.
                foreach (var domain in domains)
                {
                    if (domain.StatusOk)
                    {
                        using (var domainEntry = new DirectoryEntry(domain.Path, null, null, connectionFlags))
                        {
                            using (var searcherBaseDirectory = new DirectorySearcher(domainEntry))
                            {
                                searcherBaseDirectory.PageSize = 1000;
                                searcherBaseDirectory.Filter = adFilter;
                                using (var results = searcherBaseDirectory.FindAll())
                                {
                                    foreach (SearchResult search in results)
                                    {
                                        using (var directoryEntry = search.GetDirectoryEntry())
                                        {
                                            var path = directoryEntry.Path;

                                            if (string.IsNullOrEmpty(path))
                                            {
                                                continue;
                                            }

                                            logger.InfoFormat("Found OU path '{0}'.", path);

                                            if (ouList.Contains(path))
                                            {
                                                continue;
                                            }

                                            ouList.Add(path);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Second pass: the SIDs of all user objects under each collected path (subtree
                // search) are gathered in parallel into a BlockingCollection, which accepts
                // concurrent Add calls.
                foreach (var ou in ouList)
                {
                    using (var ouEntry = new DirectoryEntry(ou, null, null, connectionFlags))
                    {
                        using (var searcher = new DirectorySearcher(ouEntry))
                        {
                            searcher.PageSize = 1000;

                            searcher.Filter = $"objectClass={ActiveDirectoryUsersAndGroupsProperties.UserClass}";

                            logger.Info($"Search for users in OU '{ou}'.");

                            using (var resultCollection = searcher.FindAll())
                            {
                                logger.Info($"Process {resultCollection.Count} users for OU '{ou}'.");

                                var bag = new BlockingCollection<string>();
                                Parallel.For(0, resultCollection.Count,
                                    new ParallelOptions
                                    {
                                        TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                                    },
                                    i =>
                                    {
                                        using (var entryResult = resultCollection[i].GetDirectoryEntry())
                                        {
                                            var securityIdentifier = ActiveDirectory.GetPropertyValueAsSid(entryResult, ActiveDirectoryUserProperties.SecurityIdentifier);

                                            if (!string.IsNullOrEmpty(securityIdentifier))
                                            {
                                                bag.Add(securityIdentifier);
                                            }
                                        }
                                    });

                                userIds.AddRange(bag.ToArray());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the SIDs gathered so far are returned.
                logger.ErrorException(string.Empty, ex);
            }
            finally
            {
                UserImpersonation.UnImpersonate(identity);
            }
            return userIds;
        }

        /// <summary>
        /// Gets the users via userSid list. OU Aware!
        /// </summary>
        /// <param name="pageIndex">The current page index.</param>
        /// <param name="itemsPerPage">The items per page.</param>
        /// <param name="pagedData">The auto mapper model.</param>
        /// <param name="users">The user list.</param>
        /// <param name="userIds">The user ids.</param>
        private void GetUsersFromAdamViaDomainSidList(int pageIndex, int itemsPerPage, PagedDataModel<UserDomainModel> pagedData, List<UserDomainModel> users, string[] userIds)
        {
            logger.Trace("GetUsersFromAdamViaDomainSidList ... entering");
            pagedData.PageIndex = pageIndex;
            // Page count and total are taken from users as it was passed in, before this method
            // adds the loaded users.
            pagedData.PagesCount = Convert.ToInt32(Math.Ceiling((double)users.Count / itemsPerPage));
            pagedData.TotalCount = users.Count;

            // fromIndex and toIndex use a 0-based page index and are only logged.
            var fromIndex = pagedData.PageIndex * itemsPerPage;
            var toIndex = fromIndex + itemsPerPage;

            logger.InfoFormat("Start searching in ADAM. Startindex: {0}, Endindex: {1}", fromIndex, toIndex);

            var bag = new BlockingCollection<UserDomainModel>();
            // Every SID is loaded in parallel; users found are appended in completion order, not
            // in the order of userIds.
            Parallel.For(0, userIds.Length, i =>
            {
                var user = GetUser(userIds[i]);
                if (user != null)
                {
                    bag.Add(user);
                }
            });

            users.AddRange(bag.ToArray());

            logger.InfoFormat("{0} user(s) added to list.", users.Count);
        }

        /// <summary>
        /// Searches the string for the offset string and reads the following integer.
        /// </summary>
        /// <param name="filter">
        /// The string that gets searched through.
        /// </param>
        /// <returns>
        /// The offset.
        /// </returns>
        private static int GetOffsetFromFilter(String filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return -1;
            }

            // Matching ignores case. 'offset: 40' gives 40; 'offset:x' gives -1; everything after
            // the token must parse as an integer, so 'offset:40 foo' also gives -1.
            var offsetIndex = filter.IndexOf(offsetSearchString, StringComparison.OrdinalIgnoreCase);

            if (offsetIndex < 0)
            {
                return -1;
            }

            int offset;

            var offsetString = filter.Substring(offsetIndex + offsetSearchString.Length).Trim();

            logger.Info($"Found offset number: '{offsetString}'");

            if (int.TryParse(offsetString, out offset))
            {
                logger.Info($"Search with offset {offset}");

                return offset;
            }

            return -1;
        }

        /// <summary>
        /// Gets the user and group list.
        /// </summary>
        /// <param name="groupPathOu">The group path OU.</param>
        /// <param name="httpResponseBase">The HTTP response base.</param>
        /// <param name="userIds">The user ids.</param>
        /// <param name="groupPaths">The group paths.</param>
        /// <param name="maxCount">The max count.</param>
        /// <param name="multiTenancyConfig"></param>
        private void GetUserAndGroupList(string groupPathOu, HttpResponseBase httpResponseBase, ref List<string> userIds, ref List<string> groupPaths, int maxCount, MultiTenancyConfigModel multiTenancyConfig)
        {
            logger.InfoFormat("GetUserAndGroupList: '{0}'", groupPathOu);

            var array = new[] { groupPathOu };

            var filter = string.Empty;
            var searchSubfolder = true;
            var justGroups = false;

            // Lists users and groups under the path with a subtree search, no name filter and no
            // offset.
            var importList = GetAdUsersAndGroupsFromFolder(array, filter, httpResponseBase, searchSubfolder, justGroups, maxCount, multiTenancyConfig);

            foreach (var domainModel in importList.UserAndGroupList)
            {
                if (domainModel.IsUser)
                {
                    if (!userIds.Contains(domainModel.Id))
                    {
                        userIds.Add(domainModel.Id);
                    }
                }
                else
                {
                    // A group entry whose Id contains /OU= is searched again as a root; other
                    // groups are kept once in groupPaths for member expansion by the caller.
                    if (domainModel.Id.Contains("/OU="))
                    {
                        GetUserAndGroupList(domainModel.Id, httpResponseBase, ref userIds, ref groupPaths, maxCount, multiTenancyConfig);
                    }
                    else
                    {
                        if (!groupPaths.Contains(domainModel.Id))
                        {
                            groupPaths.Add(domainModel.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports all users in the specified group.
        /// </summary>
        /// <param name="usersList">The users list.</param>
        /// <param name="groupPath">The path of the group.</param>
        /// <param name="httpResponseBase">The HTTP response instance.</param>
        /// <returns>List of CcsUserOperationResult elements, which contain the import status of all users in the group.</returns>
        private ImportGroupResult ImportAllUsersOfGroup(List<string> usersList, string groupPath, HttpResponseBase httpResponseBase)
        {
            logger.Trace("ImportAllUsersOfGroup...");

            var importGroupResult = new ImportGroupResult();

            var groupOperationResult = new CcsUserOperationResult(groupPath);
            logger.Info("Check whether users are already imported.");
            for (var i = usersList.Count - 1; i >= 0; i--)
            {
                if (httpResponseBase != null && !httpResponseBase.IsClientConnected)
                {
                    logger.Info("ImportGroup was canceled by user.");

                    groupOperationResult.Success = false;
                    groupOperationResult.ErrorMessage = "Import was canceled by user.";

                    importGroupResult.CcsGroupOperationResult = groupOperationResult;
                    importGroupResult.SuccessfullyImportedUserCount = 0;
                    importGroupResult.FailedImportedUserCount = usersList.Count;

                    return importGroupResult;
                }
                // Unlike ImportGroup, only users not marked for deletion count as imported here,
                // so marked users stay in the list.
                if (CheckIfUserExists(usersList[i], Enums.DeletionFlag.IsNotMarkedForDeletion))
                {
                    logger.InfoFormat("User '{0}' is already imported.", usersList[i]);
                    usersList.RemoveAt(i);
                }
            }
            logger.InfoFormat("Still {0} user(s) to import.", usersList.Count);

            logger.Info("Check whether enough licenses are available.");
            // The license check covers only the users left after filtering and runs before any
            // import.
            licenseManager.CheckForUser(usersList.Count);

            var importErrorCount = 0;
            var importedUserCount = 0;

            if (usersList.Count != 0)
            {
                var ccsUserOperationResultList = ImportUsers(usersList.ToArray(), httpResponseBase);
                foreach (var ccsUserOperationResult in ccsUserOperationResultList)
                {
                    if (!ccsUserOperationResult.Success)
                    {
                        importErrorCount++;
                    }
                    else
                    {
                        importedUserCount++;
                    }
                }
            }
            else
            {
                groupOperationResult.Success = true;
            }

            if (importErrorCount > 0)
            {
                groupOperationResult.ErrorMessage = "ERROR_GROUP_INCOMPLETE";
                groupOperationResult.Success = false;
            }
            else
            {
                groupOperationResult.Success = true;
            }

            importGroupResult.CcsGroupOperationResult = groupOperationResult;
            importGroupResult.SuccessfullyImportedUserCount = importedUserCount;
            importGroupResult.FailedImportedUserCount = importErrorCount;
            return importGroupResult;
        }

        #endregion
    }
}
