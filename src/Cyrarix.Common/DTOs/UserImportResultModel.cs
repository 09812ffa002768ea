namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// Counts of an import or removal job.
    /// </summary>
    public class UserImportResultModel
    {
        public int Success { get; set; }
        public int Exists { get; set; }
        public int Failed { get; set; }
    }
}
