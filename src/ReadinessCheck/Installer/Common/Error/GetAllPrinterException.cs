using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when the printer enumeration process fails.
    /// </summary>
    [Serializable]
    public class GetAllPrinterException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public GetAllPrinterException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public GetAllPrinterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public GetAllPrinterException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
