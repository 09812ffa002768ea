using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when printer ports cannot be enumerated.
    /// </summary>
    [Serializable]
    public class GetAllPrinterPortsException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public GetAllPrinterPortsException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public GetAllPrinterPortsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public GetAllPrinterPortsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
