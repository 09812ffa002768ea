using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when attempts to add a printer fail.
    /// </summary>
    [Serializable]
    public class AddPrinterException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public AddPrinterException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public AddPrinterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public AddPrinterException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
