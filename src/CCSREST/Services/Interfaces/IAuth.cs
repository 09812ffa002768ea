using System.ServiceModel;
using System.Xml.Linq;

namespace CCSREST.Services.Interfaces
{
    /// <summary>
    /// The Auth route: the PowerShell client's log-on.
    /// </summary>
    [ServiceContract]
    public interface IAuth
    {
        [OperationContract]
        XElement Login(XElement logonmodel);
    }
}
