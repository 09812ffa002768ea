/*
 * Applies one DalroTo settings object to many users at once and reports progress and results.
 * Start and StartAsync split the ids into chunks and start one task per chunk. Each chunk
 * impersonates the given session and updates its users one by one through IUserManagementService.
 * Each user yields a success or failure result. Progress comes from completedCount against
 * totalCount, and both chunks and callers share these counters. GetResults and GetProgress read
 * the fields that a Start call set, so one of the Start methods must run first.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Management.User;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrarix.Common.Services.Threading
{
    /// <summary>
    /// Applies DalroTo settings to users in parallel chunks. Each chunk runs under the caller's
    /// impersonated session.
    /// </summary>
    public class ThreadedUpdate
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IUserManagementService userManagementService;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Guards both the completed counter and every user update, so chunks never touch the
        /// service at the same time.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// These are doubles so that the percentage in GetProgress divides without integer
        /// truncation.
        /// </summary>
        private double completedCount;
        private double totalCount;
        /// <summary>
        /// Starts as an empty array, so GetResults before any start waits for nothing and returns
        /// zero counts.
        /// </summary>
        private Task<IEnumerable<CcsUserOperationResult>>[] runningTasks = new Task<IEnumerable<CcsUserOperationResult>>[] { };

        public ThreadedUpdate(IUserManagementService userManagementService)
        {
            this.userManagementService = userManagementService;
        }

        public async Task StartAsync(string[] userIds, DalroToSettingsModel settings, IntPtr sessionHandle)
        {
            logger.Trace("StartAsync ... entering");

            var chunks = CreateChunks(userIds);

            // The counters are reset on each start, so a reused instance reports progress for the
            // latest run only.
            totalCount = userIds.Length;
            completedCount = 0;

            var tmpTaskList = new List<Task<IEnumerable<CcsUserOperationResult>>>();
            foreach (var chunk in chunks)
            {
                var acTuple = new Tuple<IEnumerable<string>, DalroToSettingsModel, IntPtr>(chunk, settings, sessionHandle);
                // StartNew with an async lambda yields a Task of a Task; awaiting it returns the
                // inner task, which completes only when the whole chunk is done.
                var t = await Task.Factory.StartNew(async p => await UpdateChunkAsync(p as Tuple<IEnumerable<string>, DalroToSettingsModel, IntPtr>), acTuple, cts.Token);
                tmpTaskList.Add(t);
            }

            runningTasks = tmpTaskList.ToArray();

            await Task.WhenAll(runningTasks);
        }

        public IEnumerable<CcsUserOperationResult> Start(string[] userIds, DalroToSettingsModel settings, IntPtr sessionHandle)
        {
            logger.Trace("Start ... entering");
            try
            {
                var chunks = CreateChunks(userIds);

                totalCount = userIds.Length;
                completedCount = 0;

                var tmpTaskList = new List<Task<IEnumerable<CcsUserOperationResult>>>();
                foreach (var chunk in chunks)
                {
                    var acTuple = new Tuple<IEnumerable<string>, DalroToSettingsModel, IntPtr>(chunk, settings, sessionHandle);
                    // Result blocks only until the lambda hands back its inner task at the first
                    // yield, not until the chunk finishes, so all chunks still run concurrently.
                    var t = Task.Factory.StartNew(async p => await UpdateChunkAsync(p as Tuple<IEnumerable<string>, DalroToSettingsModel, IntPtr>), acTuple, cts.Token).Result;
                    tmpTaskList.Add(t);
                }

                runningTasks = tmpTaskList.ToArray();

                Task.WaitAll(runningTasks);

                // Results are flattened in chunk order, which is also the order of userIds.
                return runningTasks.SelectMany(t => t.Result).ToList();
            }
            finally
            {
                logger.Trace("Start ... leaving");
            }
        }

        /// <summary>
        /// Blocks until all chunks finish, then counts the users updated and those that failed.
        /// </summary>
        public UserUpdateResultModel GetResults()
        {
            logger.Trace("GetResults...");

            var userUpdateResultModel = new UserUpdateResultModel();

            // An exception escaping a chunk, for example from impersonation, surfaces here as an
            // AggregateException.
            Task.WaitAll(runningTasks);

            foreach (var item in runningTasks.SelectMany(t => t.Result))
            {
                if (item.Success)
                {
                    userUpdateResultModel.Success++;
                }
                else
                {
                    userUpdateResultModel.Failed++;
                }
            }

            return userUpdateResultModel;
        }

        public void Cancel()
        {
            cts.Cancel();
        }

        /// <summary>
        /// Percent of the users done; 100 when nothing was started.
        /// </summary>
        public int GetProgress()
        {
            // A total of zero occurs before any start and for an empty id list; both report 100.
            if (totalCount <= 0)
            {
                return 100;
            }

            // Math.Round rounds halves to even: 7 of 30 gives 23.33 and returns 23, and 1 of 8
            // gives 12.5 and returns 12.
            var result = Math.Round(completedCount * 100 / totalCount);
            logger.Info(string.Format("GetProgress result is {0}.", result));
            return Convert.ToInt32(result);
        }

        private async Task<IEnumerable<CcsUserOperationResult>> UpdateChunkAsync(Tuple<IEnumerable<string>, DalroToSettingsModel, IntPtr> acTuple)
        {
            WindowsImpersonationContext impersonationContext = null;
            // Yielding returns the task to the starter at once. Without it, the starting loop
            // would run each chunk synchronously, one after another.
            await Task.Yield();

            try
            {
                // No await follows this point, so the whole loop stays on this thread and the
                // impersonation covers every user of the chunk.
                impersonationContext = UserImpersonation.ImpersonateAsLogedOnUser(acTuple.Item3);

                var returnValue = new List<CcsUserOperationResult>();

                foreach (var userId in acTuple.Item1)
                {
                    // A cancelled chunk returns only the users it reached. The others get no
                    // result and are not counted, so progress stays below 100.
                    if (cts.IsCancellationRequested)
                    {
                        logger.Info("Canceled by user.");
                        return returnValue;
                    }

                    logger.InfoFormat("Updating user '{0}'.", userId);

                    returnValue.Add(UpdateUser(userId, acTuple.Item2));

                    lock (lockObj) { completedCount++; }
                }

                return returnValue;
            }
            finally
            {
                // Runs even when impersonating threw, and in that case the context is still null.
                UserImpersonation.UnImpersonate(impersonationContext);
            }
        }

        /// <summary>
        /// Enabling a user who holds no licence yet takes a free one; with none left the user is
        /// not enabled.
        /// </summary>
        private CcsUserOperationResult UpdateUser(string userId, DalroToSettingsModel settings)
        {
            var result = new CcsUserOperationResult(userId);
            try
            {
                // Reading the user, checking licences and saving happen as one step. Because of
                // this, two chunks cannot both see the same last free licence.
                lock (lockObj)
                {
                    var user = userManagementService.GetUser(userId);
                    if (user == null)
                    {
                        throw new AdamException(AdamException.ErrorCodes.ObjectNotFound, new List<string> { userId });
                    }

                    // Only a change from not enabled to enabled, for a user who is not blocked,
                    // needs a licence. Disabling a user or saving an already enabled one skips the
                    // check.
                    if (settings.UserEnabled && !user.EnabledDalroTo && !user.IsBlocked)
                    {
                        var freeLicenses = userManagementService.GetFreeLicenseCount();
                        // The call fails only when Item1 is false and fewer than one licence is
                        // free.
                        if (!freeLicenses.Item1 && freeLicenses.Item2 < 1)
                        {
                            throw new LicenseException(LicenseException.ErrorCodes.NoFreeUserLicense);
                        }
                    }

                    user.EnabledDalroTo = settings.UserEnabled;
                    user.EnabledMobilePrint = settings.UserMobilePrintEnabled;
                    // An empty or whitespace address keeps the user's current email.
                    if (!string.IsNullOrWhiteSpace(settings.EmailAddress))
                    {
                        user.EmailAddress = settings.EmailAddress;
                    }

                    userManagementService.UpdateUser(user);
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing user or no free licence, becomes a failed
                // result with its message, and the chunk goes on with the next user.
                logger.ErrorException(string.Empty, ex);
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// The chunk count grows with the list: under 10 users gives 1 chunk, up to 100 gives 5, up
        /// to 1000 gives 10, up to 2000 gives 16, and more gives 32.
        /// </summary>
        private static IEnumerable<IEnumerable<string>> CreateChunks(IReadOnlyCollection<string> userIds)
        {
            int divider;
            if (userIds.Count < 10)
            {
                divider = 1;
            }
            else if (userIds.Count < 101)
            {
                divider = 5;
            }
            else if (userIds.Count < 1001)
            {
                divider = 10;
            }
            else if (userIds.Count < 2001)
            {
                divider = 16;
            }
            else
            {
                divider = 32;
            }

            // For example, 23 users use 5 chunks of 4 with a remainder of 3. An empty list gives
            // one empty chunk.
            var remainder = userIds.Count % divider;
            var elementsPerDivider = (userIds.Count - remainder) / divider;

            var returnValue = new List<IEnumerable<string>>();
            for (var i = 0; i < divider; i++)
            {
                // The last chunk takes the remainder. With 23 users it starts at index 16 and
                // holds 7, giving chunks of 4, 4, 4, 4 and 7.
                var count = i == divider - 1 ? elementsPerDivider + remainder : elementsPerDivider;
                returnValue.Add(userIds.Skip(elementsPerDivider * i).Take(count).ToList());
            }

            return returnValue;
        }
    }
}
