/*
 * Five cmdlets that each send one GET request, without a body, to a TPMPS/DalroTo sub-URL of the
 * connected REST service, with their parameters in the query string. Connect-TP must have run
 * first, otherwise creating the PsWebRequest throws. On success Get-RegistrationState writes a
 * view model, and the Set cmdlets write the returned value as verbose output. On failure each
 * cmdlet logs the error and writes its message text as output, in addition to any error record
 * PsWebRequest posts.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.ViewModels;
using DalroTo.PowerShell.ViewModels.Extensions;
using System.Management.Automation;
using System.Xml.Linq;

namespace DalroTo.PowerShell.MobilePrint
{
    /// <summary>
    /// Writes nothing when the call succeeds with a null Value or when the XML deserializes to
    /// null.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "RegistrationState")]
    public class GetRegistrationState : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");
            base.ProcessRecord();

            // create web request and configure with credentials from login
            PsWebRequest pswr = new PsWebRequest("TPMPS/DalroTo/RegistrationState", RequestType.Get, this);
            // get the response from web request
            ResponseModel model = pswr.GetResponse();

            if (model.Success)
            {
                logger.Info("Success");
                if (model.Value != null)
                {
                    // Value is expected to be an XML string. It is parsed into an XElement and
                    // deserialized into a MobileServerDto, which is then mapped to its view model.
                    MobileServerDto mobileServerDto = XMLConverter.FromXElement<MobileServerDto>(System.Xml.Linq.XElement.Parse((string)model.Value));
                    if (mobileServerDto != null)
                    {
                        WriteObject(mobileServerDto.ToViewModel());
                    }
                }
            }
            else
            {
                // if error while processing the command print an error message
                logger.Error(model.ErrorMessage);
                // Only the Message text of the result is written, not the view model object.
                WriteObject(new ActionResultViewModel(false, model.ErrorMessage).Message);
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }

    [Cmdlet(VerbsCommon.Set, "MobileServerConfig")]
    public class SetMobileServerConfig : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public string CBRoot { get; set; }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");
            base.ProcessRecord();
            // create sub url with parameters
            string subUrl = "TPMPS/DalroTo/MobileServerConfig?CBRoot=" + CBRoot;

            string logInfo = "subURL: '" + subUrl + "'";
            // The full sub-URL, parameters included, goes to the info log.
            logger.Info(logInfo);

            PsWebRequest pswr = new PsWebRequest(subUrl, RequestType.Get, this);
            ResponseModel model = pswr.GetResponse();

            if (model.Success)
            {
                string result = model.Value.ToString();
                string verboseMsg = "SetMobileServerConfig result : " + result;
                // The returned value appears only with -Verbose; nothing is written to output on
                // success.
                WriteVerbose(verboseMsg);
            }
            else
            {
                // if error while processing the command print an error message
                logger.Error(model.ErrorMessage);
                WriteObject(new ActionResultViewModel(false, model.ErrorMessage).Message);
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }

    /// <summary>
    /// All three parameters are mandatory and are placed in the query string in the order EMail,
    /// ExternalUrl, Step.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "RegisterServer")]
    public class SetRegisterServer : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public string EMail { get; set; }

        [Parameter(Mandatory = true, Position = 1)]
        [ValidateNotNullOrEmpty]
        public string ExternalUrl { get; set; }

        [Parameter(Mandatory = true, Position = 2)]
        [ValidateNotNullOrEmpty]
        public int Step { get; set; }
        
        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();

            // create sub url with parameters
            string subUrl = string.Format("TPMPS/DalroTo/RegisterServer?EMail={0}&ExternalUrl={1}&Step={2}", EMail, ExternalUrl, Step);

            string logInfo = "subURL: '" + subUrl + "'";
            logger.Info(logInfo);

            PsWebRequest pswr = new PsWebRequest(subUrl, RequestType.Get, this);
            ResponseModel model = pswr.GetResponse();

            if (model.Success)
            {
                string result = model.Value.ToString();
                string verboseMsg = "Register result: " + result;
                WriteVerbose(verboseMsg);
            }
            else
            {
                // if error while processing the command print an error message
                logger.Error(model.ErrorMessage);
                WriteObject(new ActionResultViewModel(false, model.ErrorMessage).Message);
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }

    /// <summary>
    /// Takes no parameters and reports the returned value only as verbose output.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SynchronizeToTPNS")]
    public class SetSynchronizeToTpns : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();
            PsWebRequest pswr = new PsWebRequest("TPMPS/DalroTo/SynchronizeToTPNS", RequestType.Get, this);
            ResponseModel model = pswr.GetResponse();
            if (model.Success)
            {
                string result = model.Value.ToString();
                string verboseMsg = "Synchronize result: " + result;
                WriteVerbose(verboseMsg);
            }
            else
            {
                // if error while processing the command print an error message
                logger.Error(model.ErrorMessage);
                WriteObject(new ActionResultViewModel(false, model.ErrorMessage).Message);
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }

    [Cmdlet(VerbsCommon.Set, "TPUserActivationMode")]
    public class SetUserActivationMode : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public int ActivationMode { get; set; }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");

            base.ProcessRecord();
            // The integer is formatted into the query: 1 yields
            // 'TPMPS/DalroTo/SetUserActivationMode?ActivationMode=1'.
            string subUrl = string.Format("TPMPS/DalroTo/SetUserActivationMode?ActivationMode={0}", ActivationMode);

            string logInfo = "subURL: '" + subUrl + "'";
            logger.Info(logInfo);

            // create web request and configure with credentials from login
            PsWebRequest pswr = new PsWebRequest(subUrl, RequestType.Get, this);
            // get the response from web request
            ResponseModel model = pswr.GetResponse();

            if (model.Success)
            {
                string result = model.Value.ToString();
                string verboseMsg = "User activation mode result: " + result;
                WriteVerbose(verboseMsg);
            }
            else
            {
                // if error while processing the command print an error message
                logger.Error(model.ErrorMessage);
                WriteObject(new ActionResultViewModel(false, model.ErrorMessage).Message);
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }
}
