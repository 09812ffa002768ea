using System.Diagnostics.CodeAnalysis;

namespace Cyrarix.Common.Models
{
    /// <summary>
    /// The outcome of a PowerShell web request, for the cmdlet pipeline.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class PsPipelineModel
    {
        public bool success { get; set; }
        public string message { get; set; }
    }
}
