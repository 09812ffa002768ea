/*
 * Implements Get-TPUser, which pages through the server's user list with an optional filter and
 * writes every collected user to the pipeline. Each loop pass posts the filter model as XML with
 * the next page index, parses the HTML-decoded reply into a paged model and appends its items.
 * Progress is reported from the previous page's index and page count. Errors become a
 * non-terminating error record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Xml.Linq;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.ViewModels;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;

namespace DalroTo.PowerShell.Users
{

    [Cmdlet(VerbsCommon.Get, "TPUser")]
    public class GetUser : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = false, Position = 0, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public Nullable<bool> IsEnabled { get; set; }

        [Parameter(Mandatory = false, Position = 1, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public Nullable<bool> IsBlocked { get; set; }

        [Parameter(Mandatory = false, Position = 2, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Underlicensed { get; set; }
        
        [Parameter(Mandatory = false, Position = 3, ValueFromPipelineByPropertyName = true)]
        public int QueryBlockSize { get; set; } = 1500;

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();
            try
            {
                var userFilterModel = new GetUserFilterModel();

                userFilterModel.IsEnabled = IsEnabled;
                userFilterModel.IsBlocked = IsBlocked;
                userFilterModel.Underlicensed = Underlicensed.IsPresent;

                // Incremented before each request, so the first request asks for page 1.
                userFilterModel.PageIndex = 0;
                userFilterModel.ItemsPerPage = QueryBlockSize;

                List<UserViewModel> users = new List<UserViewModel>();

                PagedDataModel<UserViewModel> pagedDataModel = null;

                ProgressRecord progress = new ProgressRecord(0, "Processing", "Acquire users");
                progress.PercentComplete = 1;

                // Continues while the page was full and the server's page index is below its page
                // count; with 3200 users and 1500 per page, page 3 returns 200 items and the loop
                // stops.
                do
                {
                    if(pagedDataModel != null && pagedDataModel.PagesCount > 0)
                    {
                        // Uses the previous reply; page 2 of 8 shows 25 percent.
                        progress.PercentComplete = 100 * pagedDataModel.PageIndex / pagedDataModel.PagesCount;
                    }

                    progress.RecordType = ProgressRecordType.Processing;
                    WriteProgress(progress);

                    var webRequest = new PsWebRequest("User/DalroTo/GetTPUsers", RequestType.Post,  this);
                    webRequest.SetWebRequestTimeOut(1800000);

                    userFilterModel.PageIndex++;
                    var xml = XMLConverter.ConvertObjectToXmlString(userFilterModel);

                    var query = webRequest.GetResponse( xml );


                    // A failed request ends the cmdlet without writing the users gathered so far
                    // or completing the progress bar.
                    if(!query.Success)
                    {
                        logger.Info("No Success");
                        return;
                    }

                    // The reply is HTML-decoded before being parsed as XML.
                    pagedDataModel = XMLConverter.FromXElement<PagedDataModel<UserViewModel>>(XElement.Parse(System.Web.HttpUtility.HtmlDecode(query.Value.ToString())));

                    if(!pagedDataModel.Data.Any())
                        break;

                    users.AddRange(pagedDataModel.Data);

                }
                while(pagedDataModel.Data.Count() >= userFilterModel.ItemsPerPage && pagedDataModel.PageIndex < pagedDataModel.PagesCount);


                progress.RecordType = ProgressRecordType.Completed;
                WriteProgress(progress);



                // Enumerates the list so each user is a separate pipeline object.
                WriteObject(users, true);


            }
            catch(Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                // Any exception becomes a non-terminating error with the id GetTPUserFailed, so a
                // pipeline keeps running.
                WriteError(new ErrorRecord(ex, "GetTPUserFailed", ErrorCategory.NotSpecified, null));
            }
            finally
            {
                logger.Trace("ProcessRecord ... leaving");
            }
        }


    }
}
