/*
 * Connects the PowerShell session to the REST service. The Connect-TP cmdlet turns the given URL
 * into a base address ending in CCREST and splits the user name into user and domain. It stores
 * both in the static state of PsWebRequest and then sends a logon request to Auth. The base URL
 * and credentials must be set before the PsWebRequest is created, because its constructor reads
 * them. A failed logon resets that shared state, so later cmdlets find no connection.
 */
using Cyrarix.Common;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;
using DalroTo.PowerShell.Resources;
using DalroTo.PowerShell.ViewModels;
using System.Management.Automation;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace DalroTo.PowerShell.Authentication
{
    /// <summary>
    /// Both parameters are mandatory; the output is one ActionResultViewModel that tells whether
    /// the logon succeeded.
    /// </summary>
    [Cmdlet(VerbsCommunications.Connect, "TP")]
    public class Connect : PSCmdlet
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [Parameter(Position = 0, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string TPUrl { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public PSCredential PSCredential { get; set; }

        public bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        protected override void ProcessRecord()
        {
            logger.Trace("ProcessRecord ... entering");
            base.ProcessRecord();

            string apiUrl = TPUrl;
            // add trailing slash if missing
            if (!apiUrl.EndsWith("/"))
            {
                apiUrl += "/";
            }
            apiUrl += "CCREST";

            PsWebRequest.SetRestBaseUrl(apiUrl);

            // Failed responses are also written as error records through the cmdlet that issued
            // each request.
            PsWebRequest.PostErrorsToPipeline = true;

            logger.Info("Set credentials...");

            // add support for SAM and UPN
            string domainName = null;
            string userName = PSCredential.UserName;

            int backSlashIndex = userName.IndexOf('\\');
            int atIndex = userName.IndexOf('@');

            if (backSlashIndex > -1)
            {
                logger.Info("Username format is SAM.");
                domainName = userName.Substring(0, backSlashIndex);
                userName = userName.Substring(backSlashIndex + 1, userName.Length - (backSlashIndex + 1));
            }
            else if (atIndex > -1)
            {
                logger.Info("Username format is UPN.");
                domainName = userName.Substring(atIndex + 1, userName.Length - (atIndex + 1));
                userName = userName.Substring(0, atIndex);
            }

            if (!string.IsNullOrEmpty(domainName))
            {
                logger.Info("Set Credentials with Domain");
                logger.Info("Domain " + domainName);
                logger.Info("User: " + userName);

                PsWebRequest.SetCredentials(new NetworkCredential(userName, SecureStringToString(PSCredential.Password), domainName));
            }
            else
            {
                logger.Trace("Set Credentials without Domain");
                PsWebRequest.SetCredentials(new NetworkCredential(userName, SecureStringToString(PSCredential.Password)));
            }

            // create web request and configure with credentials from login
            PsWebRequest pswr = new PsWebRequest("Auth", RequestType.Post, this);

            // The logon body carries the split user and domain, with a null domain when none was
            // found, and the password encrypted with CCSTripleDes, all serialized to XML.
            string logOn = XMLConverter.ConvertObjectToXmlString(new LogOnModel() { Username = userName, Domainname = domainName, Password = CCSTripleDes.Encrypt(SecureStringToString(PSCredential.Password)) });

            // get the response from web request
            ResponseModel model = pswr.GetResponse(logOn);

            if (model.Success)
            {
                WriteObject(new ActionResultViewModel(true, Resource.Connect_Success));
            }
            else
            {
                // Clears the base URL, cookies and credentials, so later cmdlets throw 'Not
                // connected' instead of reusing the rejected logon.
                PsWebRequest.Reset();
                WriteObject(new ActionResultViewModel(model.Success, model.ErrorMessage));
            }
            logger.Trace("ProcessRecord ... leaving");
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR and reads it into a managed string. The
        /// finally block frees the BSTR even if the read throws.
        /// </summary>
        private static string SecureStringToString(SecureString secString)
        {
            System.IntPtr pString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secString);
            try
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringBSTR(pString);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeBSTR(pString);
            }
        }
    }
}
