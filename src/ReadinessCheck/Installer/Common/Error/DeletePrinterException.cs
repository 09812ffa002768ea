using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when a printer cannot be deleted.
    /// </summary>
    [Serializable]
    public class DeletePrinterException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public DeletePrinterException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public DeletePrinterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public DeletePrinterException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
