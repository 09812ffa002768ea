using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when attempting to install a printer on the local machine
    /// which already exists.
    /// </summary>
    [Serializable]
    public class PrinterAlreadyExistsException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public PrinterAlreadyExistsException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public PrinterAlreadyExistsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public PrinterAlreadyExistsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
