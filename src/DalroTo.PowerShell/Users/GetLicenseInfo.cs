/*
 * Get-TPLicenseInfo fetches the license information from the User/License endpoint, deserializes
 * the returned XML into a LicenseModelDto and writes its view model.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.ViewModels;
using DalroTo.PowerShell.ViewModels.Extensions;
using System.IO;
using System.Management.Automation;
using System.Text;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsCommon.Get, "TPLicenseInfo")]
    public class GetLicenseInfo : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");
            base.ProcessRecord();

            // create web request and configure with credentials from login
            PsWebRequest pswr = new PsWebRequest("User/License", RequestType.Get, this);
            // get the response from web request
            ResponseModel model = pswr.GetResponse();

            // On failure nothing is written as output; the error reaches the pipeline only through
            // PsWebRequest, when PostErrorsToPipeline is set.
            if (model.Success)
            {
                logger.Info("Success");
                // Value must be a string holding the license XML; it is read back through a UTF-8
                // reader before deserialization.
                string licUser = (string)model.Value;
                MemoryStream mstrm = new MemoryStream(Encoding.UTF8.GetBytes(licUser));
                StreamReader reader = new StreamReader(mstrm, Encoding.UTF8);
                licUser = reader.ReadToEnd();
                LicenseModelDto licenseModel = (LicenseModelDto)(XMLConverter.FromXElement<LicenseModelDto>(licUser));
                WriteObject(licenseModel.ToViewModel());
            }
            logger.Trace("ProcessRecord ... leaving");
        }
    }
}
