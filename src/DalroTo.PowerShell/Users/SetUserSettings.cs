/*
 * Implements Set-TPUserSettings: it builds a DTO from the optional parameters and posts it as XML
 * to the settings endpoint for the given user ID. Success is reported only on the verbose stream;
 * a failure is logged and its message is written as ordinary output rather than as an error
 * record.
 */
using System.Management.Automation;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsCommon.Set, "TPUserSettings")]
    public class SetUserSettings : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = true, Position = 0, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        [Alias("SecurityIdentifier")]
        public string UserID { get; set; }

        /// <summary>
        /// Nullable so that leaving it out sends no value; the same holds for
        /// UserMobilePrintEnabled.
        /// </summary>
        [Parameter(Mandatory = false, Position = 1)]
        [ValidateNotNullOrEmpty]
        public bool? UserEnabled { get; set; }

        [Parameter(Mandatory = false, Position = 2)]
        [ValidateNotNullOrEmpty]
        public bool? UserMobilePrintEnabled { get; set; }

        [Parameter(Mandatory = false, Position = 3, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string EMail { get; set; }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();

            var xml = XMLConverter.ConvertObjectToXmlString(CreateDto());
            var webRequest = new PsWebRequest("User/DalroTo/Settings?sid=" + UserID, RequestType.Post,  this);

            var response = webRequest.GetResponse(xml);
            // Nothing reaches the output stream on success; use -Verbose to see it.
            if(response.Success)
            {
                WriteVerbose("Settings updated successfully.");
            }
            else
            {
                logger.Error(response.ErrorMessage);
                WriteObject(new ViewModels.ActionResultViewModel(false, response.ErrorMessage).Message);
            }

            logger.Trace("ProcessRecord ... leaving");
        }

        /// <summary>
        /// Copies only the values the caller supplied; an email of only whitespace is skipped, so
        /// the DTO's own defaults stand for every field left out.
        /// </summary>
        private SetUserSettingsDto CreateDto()
        {
            var dto = new SetUserSettingsDto();

            if (UserEnabled.HasValue)
                dto.Enabled = UserEnabled.Value;

            if (UserMobilePrintEnabled.HasValue)
                dto.MobilePrintEnabled = UserMobilePrintEnabled.Value;

            if (!string.IsNullOrWhiteSpace(EMail))
                dto.EMail = EMail;

            return dto;
        }
    }
}
