/*
 * Sends HTTP requests to the REST service and turns each reply into a ResponseModel. The base URL,
 * cookie container and credentials are static, so every instance shares what Connect-TP set
 * through SetRestBaseUrl and SetCredentials until Reset clears it. Each instance wraps one
 * HttpWebRequest: create it, optionally set a timeout, then call one GetResponse overload, with or
 * without an XML body. Failures, whether reported by the service or thrown, come back as a model
 * with Success false. They are passed to HandleResponseModel, which can write them as error
 * records through the cmdlet given to the constructor.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Models;
using Cyrarix.Common.Logging;
using System;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml.Serialization;

namespace DalroTo.PowerShell.Common
{
    public class PsWebRequest
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly PSCmdlet cmdLet;
        /// <summary>
        /// Created on first use and shared by all requests, so cookies received at logon are sent
        /// with later calls until Reset.
        /// </summary>
        private static CookieContainer cookieContainer;
        /// <summary>
        /// Null means requests fall back to the default credentials of the process.
        /// </summary>
        private static NetworkCredential credentials;
        private HttpWebRequest httpWebRequest;
        /// <summary>
        /// Null or empty means not connected; when set through SetRestBaseUrl it ends with a slash.
        /// </summary>
        private static string restBaseUrl;

        /// <summary>
        /// When true, each failed response is also written to the pipeline as a non-terminating
        /// error record.
        /// </summary>
        public static bool PostErrorsToPipeline { get; set; }

        public PsWebRequest(string subUrl, RequestType method, PSCmdlet cmdlet)
        {
            logger.Trace("Create instance of PSWebRequest(...).");

            // Fails fast when SetRestBaseUrl was never called or Reset has cleared it.
            if (string.IsNullOrEmpty(restBaseUrl))
            {
                throw new Exception("Not connected. Please call Connect-Method first.");
            }

            httpWebRequest = (HttpWebRequest)WebRequest.Create(restBaseUrl + subUrl);

            if (cookieContainer == null)
            {
                cookieContainer = new CookieContainer();
            }
            httpWebRequest.CookieContainer = cookieContainer;

            httpWebRequest.PreAuthenticate = true;
            CredentialCache credentialCache = new CredentialCache();
            // The credentials are registered for the NTLM scheme and this exact request URI only.
            credentialCache.Add(httpWebRequest.RequestUri, "NTLM", credentials);
            httpWebRequest.Credentials = credentialCache;
            if (credentials == null)
            {
                httpWebRequest.UseDefaultCredentials = true;
            }

            // RequestType.Post becomes 'POST' and RequestType.Delete becomes 'DELETE'.
            httpWebRequest.Method = method.ToString().ToUpper();

            // accept only certificates that pass validation
            httpWebRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            this.cmdLet = cmdlet;
        }

        public static void Reset()
        {
            // Clearing restBaseUrl makes the constructor throw until a new base URL is set.
            restBaseUrl = null;
            cookieContainer = null;
            credentials = null;
        }

        public static void SetCredentials(NetworkCredential networkCredential)
        {
            credentials = networkCredential;
        }

        public static void SetRestBaseUrl(string baseUrl)
        {
            logger.Trace("SetRestBaseUrl ... entering");

            // add trailing slash if missing
            if (!string.IsNullOrEmpty(baseUrl) && !baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            restBaseUrl = baseUrl;

            logger.Trace("SetRestBaseUrl ... leaving");
        }

        /// <summary>
        /// Sends the request without a body, reads the UTF-8 reply and parses it with XMLConverter.
        /// HttpWebRequest throws on transport errors and on non-success status codes, so those land
        /// in the catch block. The service's own failures arrive through the parsed Success flag.
        /// </summary>
        public ResponseModel GetResponse()
        {
            logger.Trace("GetResponse ... entering");

            ResponseModel responseModel = new ResponseModel();
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // Get the response stream
                    using (Stream responseStreamRaw = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStreamRaw, Encoding.UTF8))
                        {
                            string xmlResult = reader.ReadToEnd();

                            responseModel = XMLConverter.ConvertXmlToResponseModel(xmlResult);
                            if (!responseModel.Success)
                            {
                                HandleResponseModel(responseModel);
                            }

                            return responseModel;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.ErrorException(string.Empty, exception);
                responseModel.Success = false;
                // The full exception text, stack trace included, becomes the error message passed
                // on to the caller and to the pipeline.
                responseModel.ErrorMessage = exception.ToString();

                HandleResponseModel(responseModel);

                return responseModel;
            }
            finally
            {
                logger.Trace("GetResponse ... leaving");
            }
        }

        /// <summary>
        /// Writes requestData as a UTF-8 XML body, then reads the reply the same way as the
        /// overload without a body.
        /// </summary>
        public ResponseModel GetResponse(string requestData)
        {
            logger.Trace("GetResponse ... entering");

            ResponseModel responseModel = new ResponseModel();

            try
            {
                byte[] data = Encoding.UTF8.GetBytes(requestData);

                httpWebRequest.ContentType = "application/xml";
                // ContentLength counts bytes, not characters: 'ü' is one character but two UTF-8
                // bytes.
                httpWebRequest.ContentLength = data.Length;

                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();

                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // Get the response stream
                    using (Stream responseStreamRaw = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStreamRaw, Encoding.UTF8))
                        {
                            string xmlResult = reader.ReadToEnd();

                            responseModel = XMLConverter.ConvertXmlToResponseModel(xmlResult);
                            if (!responseModel.Success)
                            {
                                HandleResponseModel(responseModel);
                            }

                            return responseModel;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                responseModel.Success = false;
                responseModel.ErrorMessage = exception.ToString();

                HandleResponseModel(responseModel);

                return responseModel;
            }
            finally
            {
                logger.Trace("GetResponse ... leaving");
            }
        }

        /// <summary>
        /// Runs the GetResponse overload without a body and copies its success flag into the given
        /// pipeline model, plus the error message on failure.
        /// </summary>
        public ResponseModel GetResponse(PsPipelineModel psPipelineModelObject)
        {
            logger.Trace("GetResponse ... entering");

            ResponseModel responseModel = GetResponse();

            psPipelineModelObject.success = responseModel.Success;
            if (!responseModel.Success)
            {
                psPipelineModelObject.message = responseModel.ErrorMessage;
                logger.Error(psPipelineModelObject.message);

                logger.Trace("GetResponse ... leaving");
                return responseModel;
            }

            return responseModel;
        }

        /// <summary>
        /// Same as the overload above, but sends requestData as the body first.
        /// </summary>
        public ResponseModel GetResponse(string requestData, PsPipelineModel psPipelineModelObject)
        {
            logger.Trace("GetResponse ... entering");

            ResponseModel responseModel = GetResponse(requestData);

            psPipelineModelObject.success = responseModel.Success;
            if (!responseModel.Success)
            {
                psPipelineModelObject.message = responseModel.ErrorMessage;
                logger.Error(psPipelineModelObject.message);

                logger.Trace("GetResponse ... leaving");
                return responseModel;
            }

            return responseModel;
        }

        /// <summary>
        /// The timeout is in milliseconds and affects the request only if set before a GetResponse
        /// call.
        /// </summary>
        public void SetWebRequestTimeOut(int timeout)
        {
            logger.Info(string.Format("Set timeout to: {0}ms.", timeout));
            httpWebRequest.Timeout = timeout;
        }

        /// <summary>
        /// Logs the error. If PostErrorsToPipeline is set, it also writes the error as an error
        /// record with id 'ResponseError' through the constructing cmdlet.
        /// </summary>
        private void HandleResponseModel(ResponseModel responseModel)
        {
            logger.Error(responseModel.ErrorMessage);

            if (PostErrorsToPipeline)
            {
                cmdLet.WriteError(new ErrorRecord(new Exception(responseModel.ErrorMessage), "ResponseError", ErrorCategory.NotSpecified, null));
            }
        }
    }
}
