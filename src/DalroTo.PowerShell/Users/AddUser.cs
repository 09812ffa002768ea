/*
 * Add-TPUser configures the inherited ActionCmdlet for a user import. It sets four sub-URL and
 * method pairs for starting the import, reading progress, cancelling it and fetching results, plus
 * the texts shown to the user. The overrides build the XML request body from UserIds and the
 * Disabled switch. They read the result XML into a UserImportResultModel and give a result for
 * when no item is left to import.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Enums;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;
using System.Management.Automation;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsCommon.Add, "TPUser")]
    public class AddUser : ActionCmdlet
    {
        public AddUser() : base()
        {
            actionConfig.RequestStartAsync = new PSWebRequestType("User/DalroTo", RequestType.Post);
            actionConfig.RequestGetProgress = new PSWebRequestType("User/DalroTo/ImportProgress", RequestType.Get);
            // Progress and cancel share one sub-URL and differ only in the HTTP method, GET versus
            // DELETE.
            actionConfig.RequestCancel = new PSWebRequestType("User/DalroTo/ImportProgress", RequestType.Delete);
            actionConfig.RequestGetResults = new PSWebRequestType("User/DalroTo/ImportResults", RequestType.Get);
            actionConfig.ProcessName = "Import users.";
            actionConfig.ProcessDescription = "Importing {0} user(s) ({1} already exists)...";
            actionConfig.SuccessfullMessage = "The operation completed successfully.";
            actionConfig.ProcessInitializing = "Initializing user import...";
            actionConfig.AdditionalInformation = "The imported users can utilize DalroTo, and each one receives a license. The minimum license duration is 28 days. If a user no longer requires their license, it can be reassigned to another user after the 28-day period has elapsed.";
            actionConfig.RequestInfinite = true;
            actionConfig.GetResults = true;
            actionConfig.ShowAdditionalInformation = true;
        }

        [Parameter(Mandatory = false, Position = 1, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Disabled { get; set; }

        protected override string AddParamsAsXMLString()
        {
            // Disabled.IsPresent is true only when -Disabled is given; otherwise the users are
            // sent with Disabled set to false.
            return XMLConverter.ConvertObjectToXmlString(new UsersImportModel() { UserIds = UserIds, Disabled = Disabled.IsPresent });
        }

        protected override object DeserializeResults(string xmlResults)
        {
            return XMLConverter.FromXElement<UserImportResultModel>(xmlResults);
        }

        protected override object GetNoItemsLeftResult()
        {
            // Counts every requested id as already existing: with 3 UserIds this gives Exists 3,
            // Failed 0, Success 0.
            return new UserImportResultModel() { Exists = UserIds.Length, Failed = 0, Success = 0 };
        }
    }
}
