using System;

namespace Installer.Common.Error
{
    /// <summary>
    /// Thrown when Registry Key Value already exists and can't be reset due
    /// to Access Control.
    /// </summary>
    [Serializable]
    public class RegistryValueAlreadyExistsException : ApplicationException
    {
        /// <summary>
        /// Normal constructor.
        /// </summary>
        public RegistryValueAlreadyExistsException()
        {
        }

        /// <summary>
        /// Exception thrown with message.
        /// </summary>
        /// <param name="message">Associated message.</param>
        public RegistryValueAlreadyExistsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception thrown with message and inner exception.
        /// </summary>
        /// <param name="message">Associated message.</param>
        /// <param name="inner">Inner exception.</param>
        public RegistryValueAlreadyExistsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
