/*
 * Pairs a sub-URL, relative to the REST base URL, with the HTTP method used to call it.
 */
namespace DalroTo.PowerShell.Common
{
    public class PSWebRequestType
    {
        public PSWebRequestType(string subUrl, RequestType requestType)
        {
            SubUrl = subUrl;
            RequestType = requestType;
        }

        public RequestType RequestType { get; set; }

        public string SubUrl { get; set; }
    }
}
