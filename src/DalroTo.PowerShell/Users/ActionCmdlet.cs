/*
 * Runs a long user action on the server in steps: a start request carrying the user IDs as XML, a
 * progress poll once a second until the server reports 100 percent, and, if configured, a request
 * for the result XML. Subclasses fill actionConfig in their constructors and override
 * AddParamsAsXMLString and DeserializeResults to shape the request and the result. When the start
 * is not acknowledged, ProcessRecord drops the rejected ID and calls itself again. StopProcessing
 * sets isCanceled, which ends the polling loop, and sends the cancel request.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.ViewModels;

namespace DalroTo.PowerShell.Users
{
    /// <summary>
    /// Abstract base class for user action functions.
    /// </summary>
    public abstract class ActionCmdlet : PSCmdlet
    {
        #region logger

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        #endregion

        #region fields

        /// <summary>
        /// Pause between two progress polls in the loop of ProcessRecord.
        /// </summary>
        private const int updateStatusbarIntervalMs = 1000;

        /// <summary>
        /// Filled by the subclass constructor before any processing; ProcessInitializing is set
        /// only while empty, so it keeps the text built on the first ProcessRecord call.
        /// </summary>
        protected ActionConfig actionConfig = new ActionConfig();
        /// <summary>
        /// Set by StopProcessing and read by ProcessRecord's polling loop, which stops at its next
        /// check.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// Copy of UserIds taken on each ProcessRecord call; its length feeds the progress texts
        /// and the result message.
        /// </summary>
        private string[] userIDs;

        #endregion

        #region properties

        /// <summary>
        /// Can be shortened by ProcessRecord when the server rejects one of the IDs.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [Alias("SecurityIdentifier", "UserID")]
        public string[] UserIds { get; set; }

        #endregion

        #region methods

        protected override void BeginProcessing()
        {
            logger.Trace("BeginProcessing ... entering");
            isCanceled = false;

            base.BeginProcessing();

            logger.Trace("BeginProcessing ... leaving");
        }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();

            // An empty list stops the cmdlet before any request is sent.
            if(UserIds == null || !UserIds.Any())
                throw new ArgumentException("Pass either a list of user principal names or security identifiers.");

            userIDs = UserIds.ToArray();

            // ProcessDescription takes the ID count as {0}; with "Removing {0} user(s)..." and 3
            // IDs this gives "Removing 3 user(s)...".
            if(string.IsNullOrEmpty(actionConfig.ProcessInitializing))
                actionConfig.ProcessInitializing = string.Format(actionConfig.ProcessDescription, userIDs.Length);
            
            logger.Info("Open progress bar.");

            var progressWindow = new ProgressRecord(0, actionConfig.ProcessName, actionConfig.ProcessInitializing);
            WriteProgress(progressWindow);

            logger.Info("Start (async).");

            //Use webrequest to invoke action (non blocking and returns immediately).
            var psWebRequest = new PsWebRequest(actionConfig.RequestStartAsync.SubUrl, actionConfig.RequestStartAsync.RequestType, this);

            // Only this start request and the result request get the infinite timeout; progress
            // and cancel requests keep the default.
            if(actionConfig.RequestInfinite)
            {
                psWebRequest.SetWebRequestTimeOut(Timeout.Infinite);
            }

            //Invoke webrequest (start async operation).
            var xmlAsString = AddParamsAsXMLString();
            var response = psWebRequest.GetResponse(xmlAsString);

            var resultAsString = (string) response.Value;
            // The server acknowledges a start with text beginning "initialized", compared
            // case-insensitively; anything else, including an empty reply, takes the rejection
            // path.
            if(string.IsNullOrEmpty(resultAsString) || !resultAsString.ToLower().StartsWith("initialized"))
            {
                //verarbeiten wenn der Request nicht bestätigt wird
                logger.Info("Failure during initialization (Start_Async).");
                
                try
                {
                    // Expects an error like "alice: User does not exist" and strips the suffix to
                    // get "alice". A null ErrorMessage throws here and is only logged by the catch
                    // below.
                    var rejectedUserId = response.ErrorMessage.Replace(": User does not exist", "");
                    var userRemoved = false;
                    for(int j = 0; j < UserIds.Length; j++)
                    {
                        if(UserIds[j] == rejectedUserId)
                        {
                            // Removes every entry equal to the rejected ID, not just the first
                            // one.
                            UserIds = UserIds.Where(o => o != rejectedUserId).ToArray();
                            userRemoved = true;
                            break;
                        }
                    }
                    WriteObject(response.ErrorMessage);
                    // Stops when no IDs remain or the error named no listed ID, so the retry can't
                    // repeat with the same list.
                    if(UserIds.Length < 1 || !userRemoved)
                    {
                        progressWindow.PercentComplete = 100;
                        WriteProgress(progressWindow);

                        return;
                    }
                    // Restarts the whole flow with the shorter list; each retry removes at least
                    // one ID, so the depth is bounded by the number of IDs.
                    ProcessRecord();
                }
                catch(Exception e)
                {
                    // Failures on this path are logged only and reach the pipeline as nothing more
                    // than the error text written above.
                    logger.ErrorException(string.Empty, e);
                }
            }
            else
            {
                // filter handling
                int userToImport = userIDs.Length;
                // A reply like "initialized_2" gives the count still to process; with 5 IDs, {0}
                // is 2 and {1} is 3. If the part after "_" is not a number, TryParse leaves 0 and
                // the no-items path is taken.
                if(resultAsString.Contains("_")) // new version (coming from server)
                {
                    int.TryParse(resultAsString.Split('_')[1], out userToImport);
                    if(userToImport == 0)
                    {
                        logger.Info("No items left (removed during initialization). Finished process.");
                        progressWindow.PercentComplete = 100;
                        WriteProgress(progressWindow);
                        WriteObject(GetNoItemsLeftResult());
                        return;
                    }

                    progressWindow.StatusDescription = string.Format(actionConfig.ProcessDescription, userToImport, userIDs.Length - userToImport);
                }
                else // compatibility
                    progressWindow.StatusDescription = string.Format(actionConfig.ProcessDescription, userToImport);

                WriteProgress(progressWindow);

                // A stop that arrives before polling starts sends the cancel request here; the
                // loop below is then skipped.
                if(this.isCanceled)
                {
                    logger.Info("Canceled by the user (STRG-C).");
                    CancelRequest();
                }
                else
                {
                    logger.Info("Action started.");
                    progressWindow.PercentComplete = 1;
                }

                // Ends only when the server reports exactly 100 or the user cancels.
                while(progressWindow.PercentComplete != 100 && !this.isCanceled)
                {
                    logger.Info(string.Format("Wait {0}ms", updateStatusbarIntervalMs));
                    Thread.Sleep(updateStatusbarIntervalMs);

                    logger.Info("Request action progress");
                    psWebRequest = new PsWebRequest(actionConfig.RequestGetProgress.SubUrl, actionConfig.RequestGetProgress.RequestType, this);

                    // The progress reply's value is expected to be a boxed int; another type
                    // throws on this cast.
                    progressWindow.PercentComplete = (int) psWebRequest.GetResponse().Value;
                    logger.Info(string.Format("Progress is {0}%", progressWindow.PercentComplete));

                    WriteProgress(progressWindow);
                }

                if(actionConfig.GetResults)
                {
                    logger.Info("Get results");
                    //Retrieve Results per web service and write it.
                    psWebRequest = new PsWebRequest(actionConfig.RequestGetResults.SubUrl, actionConfig.RequestGetResults.RequestType, this);
                    if(actionConfig.RequestInfinite)
                        psWebRequest.SetWebRequestTimeOut(Timeout.Infinite);

                    var result = psWebRequest.GetResponse();
                    var resultXmlString = (string) result.Value;
                    // The result request's error message carries extra text shown after the result
                    // object.
                    var additionalInformation = result.ErrorMessage;

                    var deserializeResult = DeserializeResults(resultXmlString);
                    WriteObject(deserializeResult);

                    // Three outcomes: with successes and ShowAdditionalInformation,
                    // AdditionalInformation is printed unformatted; with Exists at 0, fewer
                    // successes than IDs and no extra text, it is formatted with the success count
                    // and the ID count, e.g. 3 of 5; otherwise the extra text and the success
                    // message are printed.
                    if(deserializeResult is UserImportResultModel userImportResultModel)
                    {
                        if(userImportResultModel.Success != 0 && actionConfig.ShowAdditionalInformation)
                        {
                            WriteObject(Environment.NewLine + actionConfig.AdditionalInformation);
                        }
                        else if(userImportResultModel.Exists == 0 && userIDs.Length != userImportResultModel.Success && string.IsNullOrEmpty(additionalInformation))
                        {
                            var message = string.Format(actionConfig.AdditionalInformation, userImportResultModel.Success, userIDs.Length).ToString();
                            WriteObject(Environment.NewLine + message);
                        }
                        else
                        {
                            // xml result already written
                            // write additionalInformation
                            WriteObject(Environment.NewLine + additionalInformation);
                            // write standard successful message
                            WriteObject(new ActionResultViewModel(true, actionConfig.SuccessfullMessage).Message);
                        }
                    }
                    else
                    {
                        // Also reached when DeserializeResults is not overridden and returns null.
                        WriteObject(Environment.NewLine + additionalInformation);
                    }
                }
                else
                {
                    WriteObject(new ActionResultViewModel(true, actionConfig.SuccessfullMessage).Message);
                }
                logger.Trace("ProcessRecord ... leaving");
            }
        }

        /// <summary>
        /// PowerShell calls this when the pipeline is stopped, e.g. by Ctrl-C, while ProcessRecord
        /// may still be polling.
        /// </summary>
        protected override void StopProcessing()
        {
            logger.Trace("StopProcessing ... entering");

            isCanceled = true;
            CancelRequest();

            base.StopProcessing();

            logger.Trace("StopProcessing ... leaving");
        }

        protected virtual object GetNoItemsLeftResult()
        {
            return new ActionResultViewModel(true, "After initialization there were no items left to process.").Message;
        }

        /// <summary>
        /// Default gives no result object, so ProcessRecord writes null and then only the extra
        /// text.
        /// </summary>
        protected virtual object DeserializeResults(string xmlResults)
        {
            return null;
        }

        /// <summary>
        /// Default sends just the ID array; subclasses wrap the IDs in their own DTO.
        /// </summary>
        protected virtual string AddParamsAsXMLString()
        {
            return XMLConverter.ConvertObjectToXmlString(userIDs);
        }

        /// <summary>
        /// Sends an empty body to the configured cancel endpoint and ignores the reply.
        /// </summary>
        private void CancelRequest()
        {
            logger.Trace("CancelRequest ... entering");

            var psWebRequest = new PsWebRequest(actionConfig.RequestCancel.SubUrl, actionConfig.RequestCancel.RequestType, this);
            psWebRequest.GetResponse(string.Empty);

            logger.Trace("CancelRequest ... leaving");
        }

        #endregion
    }
}
