/*
 * Implements Sync-TPUsers: it sends the sync options as XML in a PUT with no timeout, parses the
 * reply into a sync protocol and writes the result. When the server reports a new sync, it writes
 * the date, a blank line and the synced users sorted by display name; otherwise only a message
 * with the last sync date. A failed request writes nothing.
 */
using System.Linq;
using System.Management.Automation;
using System.Xml.Linq;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Services.Models;
using DalroTo.PowerShell.ViewModels;
using DalroTo.PowerShell.ViewModels.Extensions;
using DalroTo.PowerShell.Common;
using Cyrarix.Common.Logging;

namespace DalroTo.PowerShell.Users
{
    [Cmdlet(VerbsData.Sync, "TPUsers")]
    public class SyncUsers : PSCmdlet
    {
	    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

	    [Parameter(Mandatory = false, Position = 0, ValueFromPipelineByPropertyName = true)]
		[Alias("RemoveDeactivatedUsers")]
		public SwitchParameter RemoveDisabledUsers { get; set; }
		/// <summary>
		/// Has no Parameter attribute, so it can't be bound from the command line, and
		/// ProcessRecord sets it to false before the DTO is built.
		/// </summary>
		public SwitchParameter SyncMailAddresses { get; set; }

		protected override void ProcessRecord()
		{
			logger.Trace("ProcessRecord ... entering");

			SyncMailAddresses = false;

			base.ProcessRecord();

			var webRequest = new PsWebRequest("User/DalroTo/SyncAD", RequestType.Put,  this);
			// infinite timeout (necessary for query)
			webRequest.SetWebRequestTimeOut(System.Threading.Timeout.Infinite);

			// set filter
			var xml = AddParamsAsXmlString();


			var response = webRequest.GetResponse(xml);

			if(response.Success)
			{
				logger.Info("Success");

				var responseXml = (string) response.Value;
				// Encodes to UTF-8 and reads back; the reader drops a leading byte order mark, so
				// XElement.Parse does not see it.
				responseXml = new System.IO.StreamReader(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(responseXml)), System.Text.Encoding.UTF8).ReadToEnd();
				// The reply is HTML-decoded before it is parsed as XML.
				var syncProtocolModel = XMLConverter.FromXElement<AdSyncProtocolModelDto>(XElement.Parse(System.Web.HttpUtility.HtmlDecode(responseXml)));

				var users = syncProtocolModel.Users.OrderBy(x => x.DisplayName);

				// IsNew tells a fresh run from an instance that was already in sync.
				if(syncProtocolModel.IsNew)
				{
					WriteObject(new ActionResultViewModel(true, "Date of Sync: " + syncProtocolModel.SyncDate.ToShortDateString()).Message);
					WriteObject("");
					WriteObject(users.Select(m => m.ToViewModel()), true);
				}
				else
				{
					WriteObject(new ActionResultViewModel(true, "The DalroTo AD LDS instance is already synchronized. Date of last Sync: " + syncProtocolModel.SyncDate.ToShortDateString()).Message);
				}
			}

			logger.Trace("ProcessRecord ... leaving");
		}

	    private string AddParamsAsXmlString()
	    {
		    var dto = new UserSyncOptionsDto
		    {
			    RemoveDisabledUsers = RemoveDisabledUsers.IsPresent,
			    SyncMailAddresses = SyncMailAddresses.IsPresent,
		    };
			return XMLConverter.ConvertObjectToXmlString(dto);
	    }
    }
}
