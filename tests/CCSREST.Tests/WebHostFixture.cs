using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Xunit;

namespace CCSREST.Tests
{
    /// <summary>
    /// Starts stubs/webhost/start.sh (with 002 mounted at /CCREST) on free ports and its own run
    /// folder, and stops it after the tests.
    /// </summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly Dictionary<string, string> environment;
        private readonly string script;

        public WebHostFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CCS.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            script = Path.Combine(root, "stubs", "webhost", "start.sh");
            var port = FreePort();
            environment = new Dictionary<string, string>
            {
                ["WEBHOST_PORT"] = port.ToString(),
                ["WEBHOST_FCGI_PORT"] = FreePort().ToString(),
                ["WEBHOST_RUN_DIR"] = Path.Combine(Path.GetTempPath(), "ccsrest-tests-" + port)
            };
            Run("start");
            BaseUrl = $"http://127.0.0.1:{port}/CCREST/";
        }

        public string BaseUrl { get; }

        /// <summary>
        /// The HTTP status and, for a 200, the ResponseModel the service answered.
        /// </summary>
        public (HttpStatusCode Status, ResponseModel Response) Send(string method, string path, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Method = method;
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
                return (error.StatusCode, null);
            }
        }

        public void Dispose()
        {
            Run("stop");
        }

        private void Run(string command)
        {
            var info = new ProcessStartInfo("bash", $"\"{script}\" {command}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var variable in environment)
            {
                info.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, $"start.sh {command}: {output.Result}{errors}");
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
