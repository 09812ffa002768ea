/*
 * Implements Update-TPUser by configuring ActionCmdlet with the update endpoints and sending the
 * IDs with a settings model that enables or disables the users. Exactly one of -Enable and
 * -Disable must be given; the check runs when the base class builds the start request, so a wrong
 * combination stops the cmdlet before anything is sent. Results are parsed as
 * UserUpdateResultModel.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Services.Models;
using DalroTo.PowerShell.Common;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsData.Update, "TPUser")]
    public class UpdateUser : ActionCmdlet
    {

        #region constructor

        /// <summary>
        /// Sets no AdditionalInformation, so only the server's extra text and the success message
        /// are shown.
        /// </summary>
        public UpdateUser()
        {
            actionConfig.RequestStartAsync = new PSWebRequestType("User/DalroTo", RequestType.Put);
            actionConfig.RequestGetProgress = new PSWebRequestType("User/DalroTo/UpdateProgress", RequestType.Get);
            actionConfig.RequestCancel = new PSWebRequestType("User/DalroTo/UpdateProgress", RequestType.Delete);
            actionConfig.RequestGetResults = new PSWebRequestType("User/DalroTo/UpdateResults", RequestType.Get);

            actionConfig.ProcessName = "Update users.";
            actionConfig.ProcessDescription = "Updating {0} user(s)...";
            actionConfig.SuccessfullMessage = "Update was successful.";
            actionConfig.GetResults = true;
        }

        #endregion

        #region properties

        [Parameter(Position = 1, Mandatory = false)]
        public SwitchParameter Enable { get; set; }

        [Parameter(Position = 2, Mandatory = false)]
        public SwitchParameter Disable { get; set; }

        #endregion

        protected override string AddParamsAsXMLString()
        {
            // Throwing here ends ProcessRecord before the start request is sent.
            if (Enable.ToBool() == true && Disable.ToBool() == true)
            {
                throw new System.Exception("Wrong use of switch parameter. Use -Enable or -Disable, not both.");
            }

            if (Enable.ToBool() == false && Disable.ToBool() == false)
            {
                throw new System.Exception("Missing switch parameter (-Enable or -Disable).");
            }

            // After the checks above exactly one switch is set, so UserEnabled always gets a
            // value.
            UpdateUserModelDto dto = new UpdateUserModelDto();
            DalroToSettingsModel settingsModel = new DalroToSettingsModel();
            if (Enable.ToBool() == true)
            {
                settingsModel.UserEnabled = true;
            }
            if (Disable.ToBool() == true)
            {
                settingsModel.UserEnabled = false;
            }
            dto.SettingsModel = settingsModel;
            dto.UserIds = UserIds.ToArray();

            return XMLConverter.ConvertObjectToXmlString(dto);
        }

        protected override object DeserializeResults(string xmlResults)
        {
            return XMLConverter.FromXElement<UserUpdateResultModel>(xmlResults);
        }
    }
}
