/*
 * Marks a batch of users for removal in parallel. The IDs are split into chunks, and each chunk
 * runs MarkChunkForRemovalAsync, which impersonates the session in the multi-tenancy config, calls
 * UserMarkForRemoval per user and adds to completedCount under lockObj. StartAsync awaits the
 * chunk tasks, while Start blocks on them and returns the combined list of per-user results.
 * GetResults, GetResultList and GetProgress read runningTasks and the counters that the start
 * methods set, and Cancel stops each chunk before its next user.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExceptionHandl = Cyrarix.Common.ExceptionHandling;

namespace Cyrarix.Common.Services.Threading
{
    public class ThreadedRemove
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IUserManagementService userManagementService;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly object lockObj = new object();

        /// <summary>
        /// Shared by all chunk tasks; completedCount changes only under lockObj.
        /// </summary>
        private double completedCount;
        private double totalCount;
        /// <summary>
        /// Starts empty so GetResultList and GetResults return no results before a start.
        /// </summary>
        private Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>[] runningTasks = new Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>[] { };

        public ThreadedRemove(IUserManagementService userManagementService)
        {
            this.userManagementService = userManagementService;
        }

        public async Task StartAsync(string[] userIds, MultiTenancyConfigModel multiTenancyConfig)
        {
            logger.Trace("StartAsync ... entering");



            IEnumerable<IEnumerable<string>> lst = CreateChunks(userIds);

            totalCount = userIds.Length;
            completedCount = 0;

            List<Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>> tmpTaskList = new List<Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>>();

            foreach (var item in lst)
            {
                System.Tuple<IEnumerable<string>, MultiTenancyConfigModel> acTuple = new System.Tuple<IEnumerable<string>, MultiTenancyConfigModel>(item, multiTenancyConfig);

                // StartNew with an async lambda yields a task of a task. Awaiting the outer one
                // only waits until the chunk method returns its inner task at Task.Yield, so the
                // chunks still run concurrently and the inner task is the one stored.
                var t = await Task.Factory.StartNew(async p => await MarkChunkForRemovalAsync(p as Tuple<IEnumerable<string>, MultiTenancyConfigModel>), acTuple, cts.Token);
                tmpTaskList.Add(t);
            }

            runningTasks = tmpTaskList.ToArray();

            // Awaiting WhenAll rethrows the first exception of a faulted chunk.
            await Task.WhenAll(runningTasks);
        }

        public IEnumerable<Tuple<bool, ExceptionHandl.UserException>> Start(string[] userIds, MultiTenancyConfigModel multiTenancyConfig)
        {
            logger.Trace("Start ... entering");
            try
            {
                IEnumerable<IEnumerable<string>> lst = CreateChunks(userIds);

                totalCount = userIds.Length;
                completedCount = 0;

                List<Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>> tmpTaskList = new List<Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>>>();

                foreach (var item in lst)
                {
                    System.Tuple<IEnumerable<string>, MultiTenancyConfigModel> acTuple = new System.Tuple<IEnumerable<string>, MultiTenancyConfigModel>(item, multiTenancyConfig);

                    Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>> t =
                            Task.Factory.StartNew(async p => await MarkChunkForRemovalAsync(p as Tuple<IEnumerable<string>, MultiTenancyConfigModel>), acTuple, cts.Token).Result;
                    tmpTaskList.Add(t);
                }

                runningTasks = tmpTaskList.ToArray();

                // Task.WaitAll throws an AggregateException if any chunk faulted, so no results
                // are returned in that case.
                Task.WaitAll(runningTasks);

                return GetResultList();
            }
            finally
            {
                logger.Trace("Start ... leaving");
            }
        }

        public IEnumerable<Tuple<bool, ExceptionHandl.UserException>> GetResultList()
        {
            return runningTasks.SelectMany(t => t.Result).ToList();
        }

        public UserImportResultModel GetResults()
        {
            logger.Trace("GetResults...");

            UserImportResultModel userImportResultModel = new UserImportResultModel();

            userImportResultModel.Success = 0;
            userImportResultModel.Exists = 0;
            userImportResultModel.Failed = 0;

            Task.WaitAll(runningTasks);

            var lst1 = runningTasks.SelectMany(t => t.Result);

            foreach (Tuple<bool, ExceptionHandl.UserException> item in lst1)
            {
                // Item1 is the success flag from UserMarkForRemoval; Exists is never incremented
                // here and stays 0.
                if (item.Item1)
                {
                    userImportResultModel.Success++;
                    continue;
                }

                userImportResultModel.Failed++;
            }

            return userImportResultModel;
        }

        public void Cancel()
        {
            cts.Cancel();
        }

        public int GetProgress()
        {
            try
            {
                var onePercent = totalCount / 100;
                var result = Math.Round(completedCount / onePercent);
                logger.Info(string.Format("GetProgress result is {0}.", result));
                return Convert.ToInt32(result);
            }
            catch (Exception)
            {
                // Unlike ThreadedImport, a division failure, such as 0 / 0 with no users or before
                // a start, reports 100.
                return 100;
            }
        }

        private async Task<IEnumerable<Tuple<bool, ExceptionHandl.UserException>>> MarkChunkForRemovalAsync(Tuple<IEnumerable<string>, MultiTenancyConfigModel> acTuple)
        {
            System.Security.Principal.WindowsImpersonationContext impersonationContext = null;
            // Yielding first lets the method return its task to the starter at once; impersonation
            // and the removals happen in the continuation.
            await Task.Yield();

            try
            {
                // Impersonation holds for the whole chunk on the thread running it. The finally
                // undoes it on every exit, including cancellation and exceptions from
                // UserMarkForRemoval, which fault this chunk's task.
                impersonationContext = UserImpersonation.ImpersonateAsLogedOnUser(acTuple.Item2.SessionHandle);

                List<Tuple<bool, ExceptionHandl.UserException>> returnValue = new List<Tuple<bool, ExceptionHandl.UserException>>();

                foreach (var item in acTuple.Item1)
                {
                    if (cts.IsCancellationRequested)
                    {
                        logger.Info("Canceled by user.");
                        // On cancellation, the chunk returns the results of users already marked in it.
                        return returnValue.ToArray();
                    }

                    logger.InfoFormat("Removing user '{0}'.", item);

                    Tuple<bool, ExceptionHandl.UserException> exceptionList = userManagementService.UserMarkForRemoval(item, acTuple.Item2);

                    returnValue.Add(exceptionList);

                    lock (lockObj) { completedCount++; }
                }

                return returnValue.ToArray();

            }
            finally
            {
                UserImpersonation.UnImpersonate(impersonationContext);
            }
        }

        /// <summary>
        /// Same thresholds as ThreadedImport.CreateChunks. Example: 2500 IDs give divider 32,
        /// remainder 4 and 78 per chunk, so 31 chunks of 78 and a last one of 82. An empty array
        /// gives one empty chunk, whose task returns no results.
        /// </summary>
        private static IEnumerable<IEnumerable<string>> CreateChunks(IReadOnlyCollection<string> userIds)
        {
            int divider;
            if (userIds.Count < 10)
            {
                divider = 1;
            }
            else
            {
                if (userIds.Count < 101)
                {
                    divider = 5;
                }
                else
                {
                    if (userIds.Count < 1001)
                    {
                        divider = 10;
                    }
                    else
                    {
                        if (userIds.Count < 2001)
                        {
                            divider = 16;
                        }
                        else { divider = 32; }
                    }
                }
            }

            var remainder = userIds.Count % divider;
            var elementsPerDivider = (userIds.Count - remainder) / divider;

            List<IEnumerable<string>> returnValue = new List<IEnumerable<string>>();

            for (int i = 0; i < divider; i++)
            {
                if (i == divider - 1)
                {
                    System.Collections.Generic.IEnumerable<string> sl = userIds.Skip(elementsPerDivider * i).Take(elementsPerDivider + remainder);
                    returnValue.Add(sl);
                }
                else
                {
                    System.Collections.Generic.IEnumerable<string> sl = userIds.Skip(elementsPerDivider * i).Take(elementsPerDivider);
                    returnValue.Add(sl);
                }
            }

            return returnValue;
        }

    }
}
