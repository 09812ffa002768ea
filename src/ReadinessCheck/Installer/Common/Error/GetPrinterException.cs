using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Exceptio nthrown when Printer Details Could not be retrieved.
    /// </summary>
    [Serializable]
    public class GetPrinterException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public GetPrinterException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public GetPrinterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public GetPrinterException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
