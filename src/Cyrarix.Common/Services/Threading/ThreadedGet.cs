/*
 * Loads or completes user records in parallel by splitting the input into chunks and running one
 * task per chunk. One Start takes existing user models and fills a missing display name or email
 * from the user principal found by SID, saving changes through the user management service. The
 * other takes directory search results, loads each user by the SID read from its directory entry
 * and writes a missing display name back to the directory. In multi-tenancy mode it keeps only
 * users from a domain marked OK. Each task impersonates the logged-on user from the
 * configuration's session handle and undoes this in finally, and Start blocks until all tasks end
 * and returns their combined output.
 */
namespace Cyrarix.Common.Services.Threading {
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;

    using Cyrarix.Common.Helpers;
    using Cyrarix.Common.Logging;
    using Cyrarix.Common.Models;
    using Cyrarix.Common.Repository.Extensions;
    using Cyrarix.Common.Services.Interfaces;
    using Cyrarix.Common.Services.Models;

    public class ThreadedGet {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        private readonly Dictionary<string, GroupModel> groupDict;

        /// <summary>
        /// Guards completedCount, which several chunk tasks increment at the same time.
        /// </summary>
        private readonly object lockObj = new object();

        private readonly bool searchDisabled;

        private readonly IUserManagementService userManagementService;

        /// <summary>
        /// Reset by each Start together with totalCount, then counted up by one per processed item.
        /// </summary>
        private double completedCount;

        /// <summary>
        /// Replaced by each Start with the tasks of that call, one per chunk.
        /// </summary>
        private Task<IEnumerable<UserDomainModel>>[] runningTasks = new Task<IEnumerable<UserDomainModel>>[0];

        private double totalCount;

        public ThreadedGet(IUserManagementService userManagementService, bool searchDisabled,
            Dictionary<string, GroupModel> groupDict) {
            this.userManagementService = userManagementService;
            this.searchDisabled = searchDisabled;
            this.groupDict = groupDict;
        }

        /// <summary>
        /// Results follow chunk order, and input order within a chunk, because SelectMany walks the
        /// task array in the order the chunks were created.
        /// </summary>
        public IEnumerable<UserDomainModel> Start(UserDomainModel[] userDomainModels,
            MultiTenancyConfigModel multiTenancyConfig, IEnumerable<DomainModel> domains,
            CancellationToken cancellationToken) {
            logger.Trace("Start ... entering");
            try {
                // The chunks are lazy Skip/Take views over the array, so each one is enumerated
                // inside its own task.
                var chunks = CreateChunks(userDomainModels);

                totalCount = userDomainModels.Length;
                completedCount = 0;

                var tl = new List<Task<IEnumerable<UserDomainModel>>>();
                foreach(var chunk in chunks) {
                    // The tuple bundles the chunk, the configuration and the token into the single
                    // argument the worker takes.
                    var tuple = new Tuple<IEnumerable<UserDomainModel>, MultiTenancyConfigModel,
                        CancellationToken>(chunk, multiTenancyConfig, cancellationToken);

                    var t1 = Task.Run(
                        delegate { return this.FillMissingUserDetails(tuple); },
                        cancellationToken);
                    tl.Add(t1);
                }

                this.runningTasks = tl.ToArray();

                // If a task faults, WaitAll throws an AggregateException; if the token is
                // canceled, it throws OperationCanceledException instead of returning.
                Task.WaitAll(this.runningTasks, cancellationToken);

                return this.runningTasks.SelectMany(t => t.Result);
            }
            finally {
                logger.Trace("Start ... leaving");
            }
        }

        /// <summary>
        /// Same flow as the other Start, but the workers build models from directory search results
        /// and also receive the domain list for the tenancy check.
        /// </summary>
        public IEnumerable<UserDomainModel> Start(SearchResult[] userSearchResults,
            MultiTenancyConfigModel multiTenancyConfig, IEnumerable<DomainModel> domains,
            CancellationToken cancellationToken) {
            logger.Trace("Start ... entering");
            try {
                var chunks = CreateChunks(userSearchResults);

                totalCount = userSearchResults.Length;
                completedCount = 0;

                var tl = new List<Task<IEnumerable<UserDomainModel>>>();
                foreach(var chunk in chunks) {
                    var tuple = new Tuple<IEnumerable<SearchResult>, MultiTenancyConfigModel, IEnumerable<DomainModel>,
                        CancellationToken>(chunk, multiTenancyConfig, domains, cancellationToken);

                    var t1 = Task.Run(
                        delegate { return this.LoadUsersFromSearchResults(tuple); },
                        cancellationToken);
                    tl.Add(t1);
                }

                this.runningTasks = tl.ToArray();

                Task.WaitAll(this.runningTasks, cancellationToken);

                return this.runningTasks.SelectMany(t => t.Result);
            }
            finally {
                logger.Trace("Start ... leaving");
            }
        }

        /// <summary>
        /// Runs on a pool thread for one chunk. Users that have both a display name and an email
        /// pass through untouched; the others are looked up by SID and saved. A failed lookup or
        /// save is logged as a warning, and the user is still returned with whatever was already
        /// set.
        /// </summary>
        private IEnumerable<UserDomainModel> FillMissingUserDetails(
            Tuple<IEnumerable<UserDomainModel>, MultiTenancyConfigModel, CancellationToken> acTuple) {
            var context = default(WindowsImpersonationContext);
            try {
                // Impersonation comes first, so the directory lookups run under the logged-on
                // user's identity; finally undoes it even when the loop returns early or throws.
                context = UserImpersonation.ImpersonateAsLogedOnUser(acTuple.Item2.SessionHandle);

                var userDomainModels = new List<UserDomainModel>();

                foreach(var chunkItem in acTuple.Item1) {
                    var cToken = acTuple.Item3;
                    // On cancellation, the users this chunk has already handled are discarded and
                    // an empty list is returned.
                    if(cToken.IsCancellationRequested) {
                        logger.Info("Canceled by user.");
                        return new List<UserDomainModel>();
                    }

                    if(string.IsNullOrWhiteSpace(chunkItem.DisplayName) ||
                       string.IsNullOrWhiteSpace(chunkItem.EmailAddress)) {
                        try {
                            var up = this.userManagementService.GetUserPrincipalBySid(
                                chunkItem.SecurityIdentifier,
                                acTuple.Item2);
                            // Email is saved on its own, so it is persisted even when the
                            // display-name branch is skipped.
                            if(string.IsNullOrWhiteSpace(chunkItem.EmailAddress)) {
                                chunkItem.EmailAddress = up.EmailAddress;
                                this.userManagementService.UpdateUser(chunkItem);
                            }

                            // Fallback order: the principal's display name, then the account name,
                            // with the logon name used only when the account name is empty. An
                            // empty DisplayName with SamAccountName "svc01" gives "svc01".
                            if(string.IsNullOrWhiteSpace(chunkItem.DisplayName)) {
                                if(!string.IsNullOrEmpty(up.DisplayName)) {
                                    chunkItem.DisplayName = up.DisplayName;
                                }
                                else if(string.IsNullOrEmpty(up.SamAccountName)) {
                                    chunkItem.DisplayName = up.LogonName;
                                }
                                else {
                                    chunkItem.DisplayName = up.SamAccountName;
                                }

                                // Logon name is filled only inside the display-name branch, so a
                                // user that already has a display name but no logon name keeps it
                                // empty.
                                if(string.IsNullOrWhiteSpace(chunkItem.LogonName)) {
                                    chunkItem.LogonName = up.LogonName;
                                }

                                this.userManagementService.UpdateUser(chunkItem);
                            }
                        }
                        catch(Exception ex) {
                            logger.WarnException(ex.Message, ex);
                        }
                    }

                    userDomainModels.Add(chunkItem);

                    // Counted even when the lookup failed, since the user is still returned.
                    lock(this.lockObj) {
                        this.completedCount++;
                    }
                }

                return userDomainModels.ToArray();
            }
            finally {
                UserImpersonation.UnImpersonate(context);
            }
        }

        /// <summary>
        /// Runs on a pool thread for one chunk of search results. For a user whose display name is
        /// blank, the principal's values are written to the directory entry and committed.
        /// userDomainModel itself is not changed by this, so the returned model keeps the values
        /// GetUser gave.
        /// </summary>
        private IEnumerable<UserDomainModel> LoadUsersFromSearchResults(
            Tuple<IEnumerable<SearchResult>, MultiTenancyConfigModel, IEnumerable<DomainModel>, CancellationToken>
                acTuple) {
            var context = default(WindowsImpersonationContext);
            try {
                context = UserImpersonation.ImpersonateAsLogedOnUser(acTuple.Item2.SessionHandle);

                var userDomainModels = new List<UserDomainModel>();

                foreach(var searchResult in acTuple.Item1) {
                    var cToken = acTuple.Item4;
                    if(cToken.IsCancellationRequested) {
                        logger.Info("Canceled by user.");
                        return new List<UserDomainModel>();
                    }

                    // get properties from LDAP, not from GC
                    using(var userDirectoryEntry = searchResult.GetDirectoryEntry()) {
                        // The SID read from the entry is the only key used to load the stored
                        // user.
                        var sid = ActiveDirectory.GetPropertyValueAsSid(userDirectoryEntry, "objectSid");
                        var userDomainModel = this.userManagementService.GetUser(sid);
                        if(string.IsNullOrWhiteSpace(userDomainModel.DisplayName)) {
                            try {
                                var up = this.userManagementService.GetUserPrincipalBySid(
                                    userDomainModel.SecurityIdentifier,
                                    acTuple
                                        .Item2);
                                if(string.IsNullOrWhiteSpace(userDomainModel.DisplayName)) {
                                    // set data from UserPrincipal
                                    if(!string.IsNullOrEmpty(up.DisplayName)) {
                                        userDirectoryEntry.SetSingleValue("displayName", up.DisplayName);
                                    }
                                    else if(string.IsNullOrEmpty(up.SamAccountName)) {
                                        userDirectoryEntry.SetSingleValue("displayName", up.LogonName);
                                    }
                                    else {
                                        userDirectoryEntry.SetSingleValue("displayName", up.SamAccountName);
                                    }

                                    if(string.IsNullOrWhiteSpace(userDomainModel.LogonName)) {
                                        userDirectoryEntry.SetSingleValue(
                                            "DalroTo-ccLogonName",
                                            up.LogonName);
                                    }

                                    // CommitChanges writes the entry's cached property changes to
                                    // the directory in one call; a failure lands in the catch
                                    // below and the user is still kept.
                                    userDirectoryEntry.CommitChanges();
                                }
                            }
                            catch(Exception ex) {
                                logger.WarnException(ex.Message, ex);
                            }
                        }

                        // Without multi-tenancy, every loaded user is kept.
                        if(acTuple.Item2.IsMultiTenancy) {
                            // validation, if user is in correct domain
                            var isCorrectDomain = false;
                            {
                                // Every domain is checked even after a match, and one match is
                                // enough. Domain SID S-1-5-21-1-2-3 matches user
                                // S-1-5-21-1-2-3-1105 but not S-1-5-21-1-2-30-1105, which is why
                                // the dash is appended.
                                foreach(var domain in acTuple.Item3) {
                                    // A user is kept only if its SID begins with the SID of a
                                    // domain whose status is OK, followed by a dash; a blank
                                    // domain SID never matches.
                                    if(domain.StatusOk && !string.IsNullOrWhiteSpace(domain.SecurityIdentifier) &&
                                       userDomainModel.SecurityIdentifier.StartsWith(domain.SecurityIdentifier + "-")) {
                                        isCorrectDomain = true;
                                    }
                                }
                            }
                            if(!isCorrectDomain) {
                                // Skipping here leaves the using block, so the entry is still
                                // disposed; the completedCount increment below does not run for
                                // this user.
                                continue;
                            }
                        }

                        userDomainModels.Add(userDomainModel);
                    }

                    // Counts each search result that passes the tenancy check, under lockObj since
                    // the chunks run concurrently.
                    lock(this.lockObj) {
                        this.completedCount++;
                    }
                }

                return userDomainModels.ToArray();
            }
            finally {
                UserImpersonation.UnImpersonate(context);
            }
        }

        public void Cancel() {
            this.cts.Cancel();
        }

        /// <summary>
        /// Uses the same size bands as the default chunking in ThreadedAction, but gives the
        /// remainder to the last chunk instead of rounding the size up. For 23 users: 5 chunks,
        /// remainder 3, size 4; chunks 0 to 3 take 4 each (items 0 to 15), and the last skips 16
        /// and takes 7. Below 10 users everything lands in one chunk, and an empty array still
        /// yields one empty chunk.
        /// </summary>
        private static IEnumerable<IEnumerable<UserDomainModel>> CreateChunks(UserDomainModel[] userDomainModels) {
            int chunks;
            var total = userDomainModels.Length;

            // calc chunks
            if(total < 10) {
                chunks = 1;
            }
            else if(total < 101) {
                chunks = 5;
            }
            else if(total < 1001) {
                chunks = 10;
            }
            else if(total < 2001) {
                chunks = 16;
            }
            else {
                chunks = 32;
            }

            var chunkRemainder = userDomainModels.Length % chunks;
            // Subtracting the remainder first makes the division exact, so chunkSize * chunks plus
            // the remainder always equals the total.
            var chunkSize = (userDomainModels.Length - chunkRemainder) / chunks;

            var chunkList = new List<IEnumerable<UserDomainModel>>();

            // create chunks
            for(var i = 0; i < chunks; i++) {
                if(i == chunks - 1) {
                    // last chunk
                    var chunk = userDomainModels.Skip(chunkSize * i).Take(chunkSize + chunkRemainder);
                    chunkList.Add(chunk);
                }
                else {
                    var chunk = userDomainModels.Skip(chunkSize * i).Take(chunkSize);
                    chunkList.Add(chunk);
                }
            }

            return chunkList;
        }

        /// <summary>
        /// Same chunking as the overload for user models, applied to search results. For 2500
        /// results: 32 chunks, remainder 4, size 78, so the last chunk takes 82.
        /// </summary>
        private static IEnumerable<IEnumerable<SearchResult>> CreateChunks(SearchResult[] userIds) {
            int chunks;
            var total = userIds.Length;

            // calc chunks
            if(total < 10) {
                chunks = 1;
            }
            else if(total < 101) {
                chunks = 5;
            }
            else if(total < 1001) {
                chunks = 10;
            }
            else if(total < 2001) {
                chunks = 16;
            }
            else {
                chunks = 32;
            }

            var chunkRemainder = userIds.Length % chunks;
            var chunkSize = (userIds.Length - chunkRemainder) / chunks;

            var chunkList = new List<IEnumerable<SearchResult>>();

            // create chunks
            for(var i = 0; i < chunks; i++) {
                if(i == chunks - 1) {
                    // last chunk
                    var chunk = userIds.Skip(chunkSize * i).Take(chunkSize + chunkRemainder);
                    chunkList.Add(chunk);
                }
                else {
                    var chunk = userIds.Skip(chunkSize * i).Take(chunkSize);
                    chunkList.Add(chunk);
                }
            }

            return chunkList;
        }
    }
}
