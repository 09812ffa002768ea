namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// The answer of the TPNS user sync.
    /// </summary>
    public class SyncResponseModel
    {
        public int Status { get; set; }
    }
}
