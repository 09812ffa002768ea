/*
 * Disconnect-TP clears the connection state that Connect-TP stored in PsWebRequest and reports
 * success.
 */
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.Resources;
using DalroTo.PowerShell.ViewModels;
using System.Management.Automation;

namespace DalroTo.PowerShell.Authentication
{
    [Cmdlet(VerbsCommunications.Disconnect, "TP")]
    [OutputType(typeof(ActionResultViewModel))]
    public class Disconnect : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");
            base.ProcessRecord();

            // After this, any new PsWebRequest throws until Connect-TP runs again; the output is
            // only the message string.
            PsWebRequest.Reset();
            WriteObject(new ActionResultViewModel(true, Resource.Disconnect_Success).Message);

            logger.Trace("ProcessRecord ... leaving");
        }
    }
}
