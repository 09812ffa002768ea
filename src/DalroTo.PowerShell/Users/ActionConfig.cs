/*
 * Settings bag that each ActionCmdlet subclass fills in its constructor: the start, progress,
 * cancel and result endpoints, the progress texts, and how the final message is built.
 */
using DalroTo.PowerShell.Common;

namespace DalroTo.PowerShell.Users
{
    public class ActionConfig
    {
        public bool RequestInfinite { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// Format string; {0} is the count of users to process and an optional {1} the count
        /// removed during initialization.
        /// </summary>
        public string ProcessDescription { get; set; }
        public string ProcessInitializing { get; set; }
        public PSWebRequestType RequestStartAsync { get; set; }
        public PSWebRequestType RequestGetProgress { get; set; }
        public PSWebRequestType RequestCancel { get; set; }
        public bool GetResults { get; set; }
        public PSWebRequestType RequestGetResults { get; set; }
        public string SuccessfullMessage { get; set; }
        public string AdditionalInformation { get; set; }
        public bool ShowAdditionalInformation { get; set; }
    }
}
