using Cyrarix.Common.ExceptionHandling;
using Xunit;

namespace Cyrarix.Common.Tests
{
    public class CCSBaseExceptionTests
    {
        /// <summary>
        /// The error resources hold keys without text, so the message falls back to the plain
        /// exception text while the code still carries category and error.
        /// </summary>
        [Fact]
        public void MissingResourceValue_FallsBackToExceptionMessage()
        {
            var exception = new LicenseException(LicenseException.ErrorCodes.NoFreeUserLicense);

            Assert.Equal("Exception of type 'Cyrarix.Common.ExceptionHandling.LicenseException' was thrown.", exception.Message);
            Assert.Equal("00190002", exception.ErrorCodeString);
        }
    }
}
