namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Filter and page sent by Get-TPUser; PageIndex is 1-based.
    /// </summary>
    public class GetUserFilterModel
    {
        public bool? IsEnabled { get; set; }
        public bool? IsBlocked { get; set; }
        public bool Underlicensed { get; set; }
        public int PageIndex { get; set; }
        public int ItemsPerPage { get; set; }
    }
}
