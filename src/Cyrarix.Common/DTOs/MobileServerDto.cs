/*
 * The mobile-print server's registration data for the client, filled from MobileServerModel by
 * ToDto.
 */
namespace Cyrarix.Common.DTOs
{
    public class MobileServerDto
    {
        public string CbRoot { get; set; }
        public string EMail { get; set; }
        public string ExternalUrl { get; set; }
        /// <summary>
        /// The registration step.
        /// </summary>
        public int? State { get; set; }
    }
}
