/*
 * Calls the user-management service's ToggleMarkForRemoval with false for each given user ID, in
 * parallel. The IDs are split into chunks, each chunk runs on its own task under the session
 * handle's impersonation, and the caller either awaits or blocks until all chunks finish. A
 * lock-guarded counter feeds GetProgress. One cancellation source both keeps unstarted tasks from
 * running and stops running chunks between users. Because that source is never replaced, an
 * instance stays cancelled for any later run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Services.Interfaces;

namespace Cyrarix.Common.Services.Threading
{
    public class ThreadedUndoRemove
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IUserManagementService userManagementService;
        /// <summary>
        /// Stored as doubles so GetProgress divides without integer truncation; worker tasks
        /// increment completedCount only under lockObj.
        /// </summary>
        private double completedCount = 0.0d;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly Object lockObj = new Object();
        private double totalCount = 0.0d;
        private Task[] runningTasks = new Task[] { };

        public ThreadedUndoRemove(IUserManagementService userManagementService)
        {
            this.userManagementService = userManagementService;
        }

        public async Task StartAsync(String[] userIds, IntPtr sessionHandle)
        {
            logger.Trace("StartAsync ... entering");
            var chunks = CreateChunks(userIds);

            totalCount = userIds.Length;
            completedCount = 0;

            var tmpTaskList = new List<Task>();
            foreach (var chunk in chunks)
            {
                var tuple = new Tuple<IEnumerable<String>, IntPtr>(chunk, sessionHandle);
                // StartNew with an async lambda yields a Task<Task>. Awaiting it returns the inner
                // task once the chunk reaches its first await, and WhenAll waits on that inner
                // task. If the token is already cancelled, this await throws instead.
                var task = await Task.Factory.StartNew(async p => await UndoRemoveChunkAsync(p as Tuple<IEnumerable<String>, IntPtr>),
                    tuple,
                    cts.Token);
                tmpTaskList.Add(task);
            }
            runningTasks = tmpTaskList.ToArray();

            await Task.WhenAll(runningTasks);
        }

        public void Start(String[] userIds, IntPtr sessionHandle)
        {
            logger.Trace("StartAsync ... entering");
            var chunks = CreateChunks(userIds);

            totalCount = userIds.Length;
            completedCount = 0;

            var tmpTaskList = new List<Task>();
            foreach (var chunk in chunks)
            {
                var tuple = new Tuple<IEnumerable<String>, IntPtr>(chunk, sessionHandle);
                var task = Task.Factory.StartNew(async p => await UndoRemoveChunkAsync(p as Tuple<IEnumerable<String>, IntPtr>),
                    tuple,
                    cts.Token);
                // Unwrap gives the task for the whole chunk, so WaitAll blocks until every user is
                // handled, not just until each lambda first yields.
                tmpTaskList.Add(task.Unwrap());
            }
            runningTasks = tmpTaskList.ToArray();

            // Blocks the calling thread. A chunk task cancelled before it starts makes WaitAll
            // throw an AggregateException.
            Task.WaitAll(runningTasks);
        }

        public void Cancel()
        {
            cts.Cancel();
        }

        /// <summary>
        /// Percent done is completed / (total / 100). For example, 250 users with 100 done gives
        /// part 2.5 and a result of 40. With no users, 0/0 is NaN, Convert.ToInt32 throws, and the
        /// catch returns 0.
        /// </summary>
        public Int32 GetProgress()
        {
            try
            {
                var part = totalCount / 100.0d;
                var result = Math.Round(completedCount / part);
                logger.Info($"GetProgress result is {result}.");
                return Convert.ToInt32(result);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private async Task UndoRemoveChunkAsync(Tuple<IEnumerable<String>, IntPtr> acTuple)
        {
            WindowsImpersonationContext impersonationContext = null;
            // Returns to the caller before any work, so the rest of the chunk runs as a
            // continuation and StartNew's outer task completes at once.
            await Task.Yield();
            try
            {
                // Impersonation is set up per chunk because each chunk runs on its own task. The
                // finally passes the context to UnImpersonate even if this call threw and the
                // context is still null.
                impersonationContext = UserImpersonation.ImpersonateAsLogedOnUser(acTuple.Item2);

                foreach (var userId in acTuple.Item1)
                {
                    // Checked before each user, so cancellation stops a chunk between users; users
                    // already toggled stay toggled and still count toward progress.
                    if (cts.IsCancellationRequested)
                    {
                        logger.Info("Canceled by user.");
                        return;
                    }

                    logger.InfoFormat("Undo removing user '{0}'.", new Object[] {userId});
                    userManagementService.ToggleMarkForRemoval(userId, false);

                    lock (lockObj)
                    {
                        ++completedCount;
                    }
                }
            }
            finally
            {
                UserImpersonation.UnImpersonate(impersonationContext);
            }
        }

        /// <summary>
        /// partsize is the number of chunks, not their size: fewer than 10 IDs give 1 chunk, up to
        /// 100 give 5, up to 1000 give 10, up to 2000 give 16, and more give 32. Each chunk holds
        /// count / partsize IDs, and the last one also takes the remainder. For example, 23 IDs
        /// give partsize 5, chunk 4 and rest 3, so four chunks of 4 and one of 7. Zero IDs still
        /// yield one empty chunk.
        /// </summary>
        private static IEnumerable<IEnumerable<String>> CreateChunks(IReadOnlyCollection<String> userIds)
        {
            Int32 partsize;
            var delet = userIds.Count;
            if (delet < 10)
            {
                partsize = 1;
            }
            else if (delet < 101)
            {
                partsize = 5;
            }
            else if (delet < 1001)
            {
                partsize = 10;
            }
            else if (delet < 2001)
            {
                partsize = 16;
            }
            else
            {
                partsize = 32;
            }

            var rest = userIds.Count % partsize;
            var chunk = (userIds.Count - rest) / partsize;
            var chunks = new List<IEnumerable<String>>();
            for (var i = 0; i < partsize; i++)
            {
                if (i == partsize - 1)
                {
                    // Skip and Take are deferred, so each chunk reads from userIds only when its
                    // task iterates it.
                    var result = userIds.Skip(chunk * i).Take(chunk + rest);
                    chunks.Add(result);
                }
                else
                {
                    var result = userIds.Skip(chunk * i).Take(chunk);
                    chunks.Add(result);
                }
            }
            return chunks;
        }
    }
}
