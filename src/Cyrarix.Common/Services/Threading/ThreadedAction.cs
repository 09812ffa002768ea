/*
 * Runs a per-item action supplied by a subclass over an array on several dedicated threads and
 * gathers the results. StartAsync lets OnBeforeStart filter the items, splits them with
 * SplitIntoChunks and starts one thread per chunk on ExecuteActions. Each thread writes into its
 * own result list and progress value held in a ThreadParams slot. Wait joins the threads while
 * polling whether the HTTP client is still connected, and flags cancellation when it is not;
 * GetResults then concatenates the per-chunk lists. Start runs these in the needed order:
 * StartAsync, then Wait, then GetResults.
 */
namespace Cyrarix.Common.Services.Threading {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Web;

    using Cyrarix.Common.Logging;

    public abstract class ThreadedAction {
        /// <summary>
        /// When true, a worker stops before its next item once its cancel flag is set; when false,
        /// the flag set by CancelAsync or by a client disconnect is ignored and the chunk runs to
        /// the end.
        /// </summary>
        protected bool abortOnCancelation = true;

        /// <summary>
        /// When false, items whose action returns null add nothing to the results, and that
        /// includes items whose action threw, so the result count can be lower than ItemsCount.
        /// </summary>
        protected bool addNullValuesToResultSet = true;

        /// <summary>
        /// Wait polls each thread in steps of this many milliseconds, so a client disconnect is
        /// noticed within about half a second.
        /// </summary>
        private const int waitCheckIntervalMs = 500; //noone wants to wait an hour to see he canceld the process

        private string entityName;

        private string processName;

        private string processVerb;

        /// <summary>
        /// One slot per thread, at the same index as in threads; the slot is the only channel
        /// between the caller and a worker for items, results, progress and the cancel flag.
        /// </summary>
        private ThreadParams[] threadParams;

        /// <summary>
        /// Holds one list per chunk in start order; each list is also referenced by the matching
        /// ThreadParams slot and is filled only by that thread.
        /// </summary>
        private List<List<object>> threadResults;

        private Thread[] threads;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public bool IsCanceled { get; private set; }

        public bool IsRunning { get; private set; }

        public int ItemsCount { get; private set; }

        /// <summary>
        /// Item count before OnBeforeStart may replace the array; ItemsCount holds the count after
        /// it.
        /// </summary>
        public int ItemsCountOrg { get; private set; }

        protected object Params { get; private set; }

        /// <summary>
        /// Blocks until every thread has returned, either at its cancel check or after its last
        /// item.
        /// </summary>
        public void Cancel() {
            this.CancelAsync();
            this.Wait();
        }

        public void CancelAsync() {
            // Before the first start, threads is null, so only IsCanceled is set.
            if(this.threads != null) {
                // iterate backwards
                for(var i = this.threads.Length - 1; i >= 0; i--) {
                    this.threadParams[i].cancel = true;
                }
            }

            this.IsCanceled = true;
        }

        /// <summary>
        /// Averages the per-thread percentages without weighting them by chunk size: threads at 50,
        /// 100 and 0 sum to 150, and 150 / 3 rounds to 50. Before IsRunning is set and after Wait
        /// finishes, the method reports 100.
        /// </summary>
        public int GetProgressPercent() {
            if(!this.IsRunning) {
                logger.Trace("Thread is not running...");
                return 100;
            }

            var sum = 0;
            int ret;

            for(var i = this.threads.Length - 1; i >= 0; i--) {
                sum += this.threadParams[i].progressPercent;
            }

            ret = (int)Math.Round((double)sum / this.threads.Length);
            logger.Info($"GetProgress result is {ret}.");
            return ret;
        }

        /// <summary>
        /// Concatenates the per-chunk lists in chunk order, waiting first if threads are still
        /// running; it relies on StartAsync having run, since threads and threadResults are set
        /// there.
        /// </summary>
        public List<object> GetResults() {
            if(this.IsRunning) {
                logger.Info("Wait for threads to finish.");
                this.Wait();
            }

            var results = new List<object>();
            for(var i = 0; i < this.threads.Length; i++) {
                results.AddRange(this.threadResults[i]);
            }

            return results;
        }

        public List<object> Start(object[] items, HttpResponseBase httpResponseBase) {
            return this.Start(items, null, httpResponseBase);
        }

        /// <summary>
        /// Blocking form. The early return covers the case where OnBeforeStart removed all items,
        /// and it also skips the Wait hooks.
        /// </summary>
        public List<object> Start(object[] items, object @params, HttpResponseBase httpResponseBase) {
            this.StartAsync(items, @params, httpResponseBase);
            if(this.ItemsCount == 0) {
                return new List<object>();
            }

            this.Wait(httpResponseBase);
            return this.GetResults();
        }

        public List<object> Start(object[] items, object @params, HttpResponse httpResponse) {
            this.StartAsync(items, @params, httpResponse);
            if(this.ItemsCount == 0) {
                return new List<object>();
            }

            this.Wait(httpResponse);
            return this.GetResults();
        }

        public void StartAsync(object[] items) {
            // A typed null selects the HttpResponse overload, since a bare null would match both
            // StartAsync overloads.
            HttpResponse httpResponse = null;
            this.StartAsync(items, null, httpResponse);
        }

        /// <summary>
        /// OnBeforeStart can replace items and the response through ref, which is why ItemsCountOrg
        /// is captured before it and ItemsCount after it.
        /// </summary>
        public void StartAsync(object[] items, object @params, HttpResponseBase httpResponseBase) {
            this.Params = @params;
            this.ItemsCountOrg = items.Length;
            this.OnBeforeStart(ref items, ref httpResponseBase);
            this.ItemsCount = items.Length;
            if(items.Length == 0) {
                // Empty arrays keep GetResults and Wait working after an empty start; IsRunning
                // stays false.
                this.threads = new Thread[0];
                this.threadParams = new ThreadParams[0];
                this.threadResults = new List<List<object>>();
                logger.Info("Stop action because no items left. Filtered in On_Before_Start?!.");
                return;
            }

            logger.Info($"Number of {this.entityName} to {this.processVerb} is: {items.Length}.");
            logger.Info($"Split {this.entityName} list into chunks.");

            var chunks = this.SplitIntoChunks(items.ToList());

            logger.Info($"Initialize list with operation results for every chunk.");
            this.threadResults = new List<List<object>>();
            logger.Info($"Start threads for user chunks.");
            var i = 0;
            // Sized by the chunks actually returned, not by the chunk count that SplitIntoChunks
            // computed.
            this.threads = new Thread[chunks.Count];
            this.threadParams = new ThreadParams[chunks.Count];

            foreach(var chunk in chunks) {
                logger.Info($"Starting thread no. {i} ...");
                logger.Info($"Initialize thread return value.");

                this.threadResults.Add(new List<object>());

                logger.Info($"Initialize thread parameter.");
                this.threadParams[i] = new ThreadParams();
                // This is the same list object just appended to threadResults, so whatever the
                // worker adds is read later by GetResults without copying.
                this.threadParams[i].results = this.threadResults.ElementAt(this.threadResults.Count - 1);
                this.threadParams[i].items = chunk;

                logger.Info($"Start thread.");
                var ts = new ParameterizedThreadStart(this.ExecuteActions);

                this.threads[i] = new Thread(ts);
                this.threads[i].Start(this.threadParams[i]);

                i++;
            }

            // Set only after every thread has started, so GetProgressPercent reports 100 until
            // then.
            this.IsRunning = true;
            this.OnAfterStart();
        }

        /// <summary>
        /// Same steps as the HttpResponseBase overload; only the response type passed to
        /// OnBeforeStart differs.
        /// </summary>
        public void StartAsync(object[] items, object @params, HttpResponse httpResponse)
        {
            this.Params = @params;
            this.ItemsCountOrg = items.Length;
            this.OnBeforeStart(ref items, ref httpResponse);
            this.ItemsCount = items.Length;
            if(items.Length == 0)
            {
                this.threads = new Thread[0];
                this.threadParams = new ThreadParams[0];
                this.threadResults = new List<List<object>>();
                logger.Info("Stop action because no items left. Filtered in On_Before_Start?!.");
                return;
            }

            logger.Info($"Number of {this.entityName} to {this.processVerb} is: {items.Length}.");
            logger.Info($"Split {this.entityName} list into chunks.");

            var chunks = this.SplitIntoChunks(items.ToList());

            logger.Info("Initialize list with operation results for every chunk.");
            this.threadResults = new List<List<object>>();
            logger.Info("Start threads for user chunks.");
            var i = 0;
            this.threads = new Thread[chunks.Count];
            this.threadParams = new ThreadParams[chunks.Count];

            foreach(var chunk in chunks)
            {
                logger.Info($"Starting thread no. {i} ...");
                logger.Info("Initialize thread return value.");

                this.threadResults.Add(new List<object>());

                logger.Info("Initialize thread parameter.");
                this.threadParams[i] = new ThreadParams();
                this.threadParams[i].results = this.threadResults.ElementAt(this.threadResults.Count - 1);
                this.threadParams[i].items = chunk;

                logger.Info("Start thread.");
                var ts = new ParameterizedThreadStart(this.ExecuteActions);

                this.threads[i] = new Thread(ts);
                this.threads[i].Start(this.threadParams[i]);

                i++;
            }

            this.IsRunning = true;
            this.OnAfterStart();
        }

        public void Wait() {
            // The cast picks the HttpResponseBase overload; with a null response no disconnect
            // check is made and the wait is a plain join.
            this.Wait((HttpResponseBase)null);
        }

        public void Wait(HttpResponseBase httpResponseBase) {
            this.OnBeforeWait();

            logger.Info("Wait for all threads to get the complete result...");
            // Threads are joined from last to first, and each Join with a timeout doubles as a
            // poll. When the client has disconnected, only this thread's flag is set and it is
            // joined without a timeout; later threads are flagged in turn as long as the client
            // stays disconnected.
            for(var i = this.threads.Length - 1; i >= 0; i--) {
                logger.Info($"Wait for thread no. {i}.");
                do {
                    if(httpResponseBase != null && !httpResponseBase.IsClientConnected) {
                        logger.Info($"Progress '{this.processName}' was cancelled by user.");
                        this.IsCanceled = true;
                        logger.Info($"Abort thread no. {i}.");
                        this.threadParams[i].cancel = true;
                        logger.Info($"Wait for thread.");
                        this.threads[i].Join();
                        logger.Info($"Thread cancellation completed.");
                        break;
                    }
                } while(!this.threads[i].Join(waitCheckIntervalMs));
                logger.Info($"Thread no. {i} completed.");
            }

            logger.Info("All threads joined.");
            // Cleared after all joins, so GetResults no longer waits and GetProgressPercent
            // reports 100.
            this.IsRunning = false;
            this.OnAfterWait();
        }

        /// <summary>
        /// Mirrors the HttpResponseBase version for the HttpResponse type.
        /// </summary>
        public void Wait(HttpResponse httpResponse) {
            this.OnBeforeWait();

            logger.Info("Wait for all threads to get the complete result...");
            for(var i = this.threads.Length - 1; i >= 0; i--) {
                logger.Info($"Wait for thread nr. {i}.");
                do {
                    if(httpResponse != null && !httpResponse.IsClientConnected) {
                        logger.InfoFormat("Progress '{0}' was canceled by user.", this.processName);
                        this.IsCanceled = true;
                        logger.InfoFormat("Abort thread nr. {0}.", i);
                        this.threadParams[i].cancel = true;
                        logger.Info("Wait for thread.");
                        this.threads[i].Join();
                        logger.Info("Thread cancelation completed.");
                        break;
                    }
                } while(!this.threads[i].Join(waitCheckIntervalMs));
                logger.InfoFormat("Thread nr. {0} completed.", i);
            }

            logger.Info("All threads joined.");
            this.IsRunning = false;
            this.OnAfterWait();
        }

        /// <summary>
        /// Runs on a worker thread once per item; an exception is logged and treated as a null
        /// result.
        /// </summary>
        protected abstract object ExecuteAction(object item);
        protected virtual void OnAfterStart() { }

        protected virtual void OnAfterWait() { }

        protected virtual void OnBeforeStart(ref object[] items, ref HttpResponseBase httpResponseBase) { }

        protected virtual void OnBeforeStart(ref object[] items, ref HttpResponse httpResponse) { }

        protected virtual void OnBeforeWait() { }

        protected void SetNames(string entityNameParam, string processNameParam, string processVerbParam) {
            this.entityName = entityNameParam;
            this.processName = processNameParam;
            this.processVerb = processVerbParam;
        }

        /// <summary>
        /// Picks the chunk count from the item count (under 10: 1, up to 100: 5, up to 1000: 10, up
        /// to 2000: 16, else 32) and rounds the chunk size up. For 23 items: 5 chunks, 23 / 5 = 4,
        /// and 4 * 5 = 20 &lt; 23, so the size becomes 5.
        /// </summary>
        protected virtual List<List<object>> SplitIntoChunks(List<object> items) {
            logger.Trace("Using default chunking method.");

            int chunkCount;

            var itemCount = items.Count;
            if(itemCount < 10) {
                chunkCount = 1;
            }
            else if(itemCount < 101) {
                chunkCount = 5;
            }
            else if(itemCount < 1001) {
                chunkCount = 10;
            }
            else if(itemCount < 2001) {
                chunkCount = 16;
            }
            else {
                chunkCount = 32;
            }

            var chunkSize = items.Count / chunkCount;
            if(chunkSize * chunkCount < items.Count) {
                chunkSize++;
            }

            logger.InfoFormat("Split into {0} chunks...", chunkCount);
            return Core.SplitListIntoChunks(items, chunkSize);
        }

        /// <summary>
        /// Worker body for one chunk. The outer catch keeps an exception raised outside the
        /// per-item catch, such as a failed cast of the parameter, from escaping the thread.
        /// </summary>
        private void ExecuteActions(object @params) {
            logger.Trace("ExecuteActions ... entering");
            try {
                var threadParams = (ThreadParams)@params;

                var i = 0;
                foreach(var item in threadParams.items) {
                    // The cancel check runs before each item, so the item in progress always
                    // completes.
                    if(this.abortOnCancelation && threadParams.cancel) {
                        break;
                    }

                    object result = null;
                    try {
                        result = this.ExecuteAction(item);
                    }
                    catch(Exception ex) {
                        logger.ErrorException(string.Empty, ex);
                    }

                    if(result != null || this.addNullValuesToResultSet) {
                        threadParams.results.Add(result);
                    }

                    i++;
                    // 100 * i is computed in integers before the float division. For item 1 of 3
                    // that gives 100 / 3.0 = 33.33, rounded to 33, and reaching the last item
                    // gives exactly 100.
                    threadParams.progressPercent = (int)Math
                        .Round(100 * i / (float)threadParams.items.Count, 0);
                }
            }
            catch(Exception ex) {
                logger.ErrorException(string.Empty, ex);
            }
        }
    }
}
