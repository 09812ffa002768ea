/*
 * Round-trips ResponseModel through the same XML text that the server writes and the client
 * parses. The tests check that values keep their type and that Success follows from the error
 * message.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Xunit;

namespace Cyrarix.Common.Tests
{
    /// <summary>
    /// The server (002) writes XMLConverter.ToXElement(response); the client (009) reads the
    /// text with XMLConverter.ConvertXmlToResponseModel.
    /// </summary>
    public class ResponseModelXmlTests
    {
        private static ResponseModel RoundTrip(ResponseModel response)
        {
            // The element's ToString output is the text that crosses the wire.
            string wire = XMLConverter.ToXElement(response).ToString();
            return XMLConverter.ConvertXmlToResponseModel(wire);
        }

        [Fact]
        public void IntValueComesBackAsInt()
        {
            var read = RoundTrip(new ResponseModel { Value = 42 });

            Assert.True(read.Success);
            // This is an unboxing cast: it throws unless the value came back as a boxed int, not a
            // string or a long.
            Assert.Equal(42, (int)read.Value);
        }

        [Fact]
        public void StringValueCarryingXmlComesBackAsString()
        {
            var result = new UserImportResultModel { Success = 2, Exists = 1, Failed = 0 };
            // The value is XML text. It must come back as one string, not as nested elements, so
            // that FromXElement can read it again.
            var read = RoundTrip(new ResponseModel { Value = XMLConverter.ToXElement(result).ToString() });

            var back = XMLConverter.FromXElement<UserImportResultModel>((string)read.Value);
            Assert.Equal(2, back.Success);
            Assert.Equal(1, back.Exists);
        }

        [Fact]
        public void ErrorMessageMakesResponseFail()
        {
            // Success is left unset; setting an error message alone makes it read back as false.
            var read = RoundTrip(new ResponseModel { ErrorMessage = "User not found" });

            Assert.False(read.Success);
            Assert.Equal("User not found", read.ErrorMessage);
        }
    }
}
