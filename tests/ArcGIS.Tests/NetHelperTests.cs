/*
 * Drives NetHelper's web request and its table of service address builders against a local
 * HttpListener. The constructor finds a free port, starts the listener there and runs the serve
 * loop in the background. Each test builds its parameters through Invoke and checks the status and
 * body. Dispose closes the listener, after which the loop no longer runs.
 */
using ArcGIS.Common;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ArcGIS.Tests
{
    /// <summary>
    /// Requests go to an HttpListener on 127.0.0.1 that answers "METHOD body" for /echo and 500
    /// for anything else.
    /// </summary>
    public class NetHelperTests : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_szBaseUrl;

        public NetHelperTests()
        {
            // Binding to port 0 makes the system choose a free port, which is read back from
            // LocalEndpoint. The probe is then stopped so the HttpListener below can bind that
            // port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_szBaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            m_Listener.Prefixes.Add(m_szBaseUrl);
            m_Listener.Start();
            // The serve loop runs on the thread pool and is not awaited, so the constructor
            // returns while the loop waits for requests.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                var context = await m_Listener.GetContextAsync();
                // The whole request body is read so the reply can echo it. A GET has an empty
                // body, which gives the reply "GET " with a trailing space.
                string szBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Any path other than /echo answers 500, which gives the failing test its non-OK
                // status. The body text is still written.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/echo" ? 200 : 500;
                byte[] reply = Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {szBody}");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                // Closing the response sends it. The loop then waits for the next request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private bool Invoke(string szPath, NetHelper.HttpRequestMethod method, string szBody, out NetHelper.HttpResponseResult result)
        {
            // The method goes to the constructor, while the body and content type are set as
            // properties. An empty body gets an empty content type; any other body is sent as
            // form-encoded.
            var param = new NetHelper.HttpRequestParameters(null, method)
            {
                Uri = new Uri(m_szBaseUrl + szPath),
                Body = szBody,
                ContentType = szBody == "" ? "" : "application/x-www-form-urlencoded"
            };
            return NetHelper.WebRequestInvoke(param, out result);
        }

        [Fact]
        public void GetAndPostGiveStatusAndBody()
        {
            Assert.True(Invoke("echo", NetHelper.HttpRequestMethod.GET, "", out var getResult));
            Assert.Equal(HttpStatusCode.OK, getResult.StatusCode);
            // The trailing space is the separator the server writes before an empty body.
            Assert.Equal("GET ", getResult.Body);

            // The body goes out unchanged: its percent escape comes back as written, not decoded.
            Assert.True(Invoke("echo", NetHelper.HttpRequestMethod.POST, "&f=json&where=1%3D1", out var postResult));
            Assert.Equal(HttpStatusCode.OK, postResult.StatusCode);
            Assert.Equal("POST &f=json&where=1%3D1", postResult.Body);
        }

        [Fact]
        public void FailedRequestReturnsFalseAndNoOkStatus()
        {
            // A 500 reply makes the call return false. The result's body is expected to be empty
            // even though the server wrote text.
            Assert.False(Invoke("missing", NetHelper.HttpRequestMethod.GET, "", out var result));
            Assert.NotEqual(HttpStatusCode.OK, result.StatusCode);
            Assert.Equal("", result.Body);
        }

        [Fact]
        public void RequestDictBuildsServiceAddresses()
        {
            // RequestDict is filled by InitRequestDictionary, so this call must come first. Each
            // entry turns an array of strings into a Uri.
            NetHelper.InitRequestDictionary();
            var dict = NetHelper.RequestDict;

            Assert.Equal("https://h/FeatureServer?f=json&token=T",
                dict[NetHelper.RequestType.kRequestWebFeatureWithToken](new[] { "https://h/FeatureServer", "T" }).AbsoluteUri);
            Assert.Equal("https://h/FeatureServer/3?f=json",
                dict[NetHelper.RequestType.kQueryLayerById](new[] { "https://h/FeatureServer", "3" }).AbsoluteUri);
            // The seven strings fill, in order, the service address, bbox, bboxSR, size, imageSR,
            // format and transparent. dpi is fixed at 96 whatever is passed.
            Assert.Equal("https://h/MapServer/export?f=json&bbox=0,0,10,5&bboxSR=3857&size=200,100&dpi=96&imageSR=3857&format=PNG32&transparent=True",
                dict[NetHelper.RequestType.kRequestMapImage](new[] { "https://h/MapServer", "0,0,10,5", "3857", "200,100", "3857", "PNG32", "True" }).AbsoluteUri);
            string szToken = dict[NetHelper.RequestType.kRequestToken](new[] { "ID", "CODE", "VERIFIER" }).AbsoluteUri;
            Assert.Contains("client_id=ID&grant_type=authorization_code", szToken);
            // Only parts of the token address are checked: the client id and grant type in its
            // query, and the code and verifier at its end.
            Assert.EndsWith("&code=CODE&code_verifier=VERIFIER", szToken);
        }
    }
}
