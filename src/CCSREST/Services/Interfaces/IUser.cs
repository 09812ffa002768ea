/*
 * WCF contract for the user operations, each returning an XElement. Import, remove and update each
 * come as a four-call set: Start takes the XML user list or update model, while GetProgress,
 * Cancel and GetResults take no argument, so they name no particular run. GetSettings and
 * SetSettings address one user by sid; GetTPUsers takes an XML filter.
 */
using System.ServiceModel;
using System.Xml.Linq;

namespace CCSREST.Services.Interfaces
{
    /// <summary>
    /// The User route: import, remove, update and list the product's users, their settings and
    /// the licence usage.
    /// </summary>
    [ServiceContract]
    public interface IUser
    {
        [OperationContract]
        XElement ImportTPUsers_Start(XElement xmlUserIdList);

        [OperationContract]
        XElement ImportTPUsers_GetProgress();

        [OperationContract]
        XElement ImportTPUsers_Cancel();

        [OperationContract]
        XElement ImportTPUsers_GetResults();

        [OperationContract]
        XElement RemoveTPUsers_Start(XElement xmlUserIdList);

        [OperationContract]
        XElement RemoveTPUsers_GetProgress();

        [OperationContract]
        XElement RemoveTPUsers_Cancel();

        [OperationContract]
        XElement RemoveTPUsers_GetResults();

        [OperationContract]
        XElement UpdateTPUsers_Start(XElement xmlUpdateTPUserModel);

        [OperationContract]
        XElement UpdateTPUsers_GetProgress();

        [OperationContract]
        XElement UpdateTPUsers_Cancel();

        [OperationContract]
        XElement UpdateTPUsers_GetResults();

        [OperationContract]
        XElement SyncTPUsers(XElement xElement);

        [OperationContract]
        XElement GetTPLicenseInfo();

        [OperationContract]
        XElement GetSettings(string sid);

        [OperationContract]
        XElement SetSettings(string sid, XElement dalroToSettingsModel);

        [OperationContract]
        XElement GetTPUsers(XElement xmlUserFilter);
    }
}
