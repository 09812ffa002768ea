namespace Cyrarix.Common.Models
{
    /// <summary>
    /// What the JSON actions return: a value, or the error filled in by Core.FillResultModelByException.
    /// </summary>
    public class ResultModel
    {
        public object Value { get; set; }
        public bool Success { get; set; }
        public string ErrorCategory { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
    }
}
