/*
 * Implements Get-TPUserSettings: it requests one user's settings by ID passed as the sid query
 * value, parses the XML reply into a settings DTO and writes its view model. A null reply value
 * counts as an unknown user and produces a warning; a failed request writes nothing.
 */
using System.Management.Automation;
using System.Xml.Linq;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.ViewModels.Extensions;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsCommon.Get, "TPUserSettings")]
    public class GetUserSettings : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = true, Position = 0, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        [Alias("SecurityIdentifier")]
        public string UserID { get; set; }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();

            var webRequest = new PsWebRequest($"User/DalroTo/Settings?sid={UserID}", RequestType.Get,  this);

            var response = webRequest.GetResponse();

            if(response.Success)
            {
                logger.Info("Success");

                var xml = (string) response.Value;

                DalroToSettingsModelDto settingsDto;
                // A successful request with no value means the ID matched no user.
                if(xml == null)
                {
                    string message = "User not found: " + UserID;
                    WriteWarning(message);
                    return;
                }

                settingsDto = XMLConverter.FromXElement<DalroToSettingsModelDto>(XElement.Parse(xml));
                WriteObject(settingsDto.ToViewModel());
            }

            logger.Trace("ProcessRecord ... leaving");
        }

    }
}
