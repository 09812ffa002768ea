/*
 * Starts a web host and sends HTTP requests to the service under its CCREST/ path. Each answer
 * comes back as a status plus the parsed ResponseModel. Send writes an optional UTF-8 XML body
 * before it asks for the response, and turns HTTP error statuses into a null model instead of an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Tests.Shared;

namespace CCSREST.Tests
{
    /// <summary>
    /// The started web host, with 002 mounted at /CCREST.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        /// <summary>
        /// Started when the fixture is built; Dispose stops it.
        /// </summary>
        private readonly WebHost host = new WebHost();

        public string BaseUrl => host.Url + "CCREST/";

        /// <summary>
        /// The HTTP status and, for a 200, the ResponseModel the service answered.
        /// </summary>
        public (HttpStatusCode Status, ResponseModel Response) Send(string method, string path, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Method = method;
            // 300000 ms is five minutes.
            request.Timeout = 300000;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/xml";
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return (response.StatusCode, XMLConverter.ConvertXmlToResponseModel(reader.ReadToEnd()));
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                // GetResponse throws for non-success statuses. When a response did come back, its
                // status is returned with no model. A failure with no HTTP response, such as a
                // refused connection, still propagates out of Send.
                return (error.StatusCode, null);
            }
        }

        public void Dispose() => host.Dispose();
    }
}
