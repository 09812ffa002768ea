namespace Cyrarix.Common.Models.FarmManagement
{
    /// <summary>
    /// The mobile print server's answer to a registration.
    /// </summary>
    public class TpmpsResponseModel
    {
        public int Result { get; set; }
    }
}
