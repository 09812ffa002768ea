/*
 * WCF contract for the mobile-print server: each operation returns an XElement, and the
 * registration step, activation mode and CBRoot are passed as plain parameters.
 */
using System.ServiceModel;
using System.Xml.Linq;

namespace CCSREST.Services.Interfaces
{
    /// <summary>
    /// The TPMPS route: the mobile-print server's registration and settings.
    /// </summary>
    [ServiceContract]
    public interface ITpmps
    {
        [OperationContract]
        XElement RegisterServer(string EMail, string ExternalUrl, int Step);

        [OperationContract]
        XElement SetUserActivationMode(int ActivationMode);

        [OperationContract]
        XElement RegistrationState();

        [OperationContract]
        XElement SynchronizeToTPNS();

        [OperationContract]
        XElement MobileServerConfig(string CBRoot);
    }
}
