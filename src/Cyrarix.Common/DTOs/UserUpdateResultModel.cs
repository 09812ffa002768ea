namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Counts of an update job.
    /// </summary>
    public class UserUpdateResultModel
    {
        public int Success { get; set; }
        public int Failed { get; set; }
    }
}
