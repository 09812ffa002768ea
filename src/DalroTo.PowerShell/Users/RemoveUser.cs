/*
 * Implements Remove-TPUser by configuring ActionCmdlet with the removal endpoints and texts and
 * sending the IDs together with the Undo switch. The result is parsed as a UserImportResultModel,
 * which lets the base class print how many of the IDs were removed.
 */
using System.Management.Automation;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using DalroTo.PowerShell.Common;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsCommon.Remove, "TPUser")]
    public class RemoveUser : ActionCmdlet
    {
        #region constructor

        /// <summary>
        /// Progress and cancel share one URL and differ only in the HTTP verb.
        /// </summary>
        public RemoveUser()
        {
            actionConfig.RequestStartAsync = new PSWebRequestType("User/DalroTo", RequestType.Delete);
            actionConfig.RequestGetProgress = new PSWebRequestType("User/DalroTo/RemoveProgress", RequestType.Get);
            actionConfig.RequestCancel = new PSWebRequestType("User/DalroTo/RemoveProgress", RequestType.Delete);
            actionConfig.RequestGetResults = new PSWebRequestType("User/DalroTo/RemoveResults", RequestType.Get);

            actionConfig.ProcessName = "Remove users.";
            actionConfig.ProcessDescription = "Removing {0} user(s)...";
            actionConfig.SuccessfullMessage = "Removing users was successful.";
            // Formatted by the base class with the success count and the ID count.
            actionConfig.AdditionalInformation = "Removed {0} ouf of {1} user(s) successfully.";
            actionConfig.GetResults = true;
            // False lets the base class print the formatted count rather than the raw text.
            actionConfig.ShowAdditionalInformation = false;
        }

        #endregion

        #region properties

        [Parameter(Mandatory = false, Position = 1, ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Undo { get; set; }

        #endregion

        #region methods

        protected override object DeserializeResults(string xmlResults)
        {
            return XMLConverter.FromXElement<UserImportResultModel>(xmlResults);
        }

        protected override string AddParamsAsXMLString()
        {
            // The base class calls this before the result step, so the changed message is the one
            // printed at the end.
            if (Undo.IsPresent)
            {
                actionConfig.SuccessfullMessage = "Undo removing users was successful.";
            }

            var dto = new UsersRemoveModel
                      {
                          UserIds = UserIds,
                          Undo = Undo.IsPresent
                      };
            return XMLConverter.ConvertObjectToXmlString(dto);
        }

        #endregion
    }
}
