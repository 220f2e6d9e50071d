/*
 * Builds and sends HTTP requests to ArcGIS web services and maps their OAuth responses.
 * InitRequestDictionary fills the shared static RequestDict with URI templates keyed by request
 * kind, so it must run before any lookup. Callers format a Uri from it, wrap it in
 * HttpRequestParameters and pass that to WebRequestInvoke, which calls WebRequestResponse and
 * reads the body into an HttpResponseResult. GenerateCodeChallenge produces the verifier and
 * challenge pair that go into the login and token templates. The download methods and
 * WebRequestInvoke swallow exceptions and signal failure through null, false or nothing at all.
 */
using CADFramework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ArcGIS.Common
{
    public class NetHelper
    {
        public enum HttpRequestMethod
        {
            GET,
            POST
        }

        public enum RequestType
        {
            kLogin,
            kRequestToken,
            kRequestRefreshToken,
            kRequestWebFeature,
            kQueryLayerById,
            kQueryLayerByIdWithToken,
            kRequestWebFeatureWithToken,
            kRequestMapImage,
            kRequestMapIdentify
        }

        /// <summary>
        /// Stays null until InitRequestDictionary runs, and a second call replaces the whole
        /// dictionary.
        /// </summary>
        public static Dictionary<RequestType, RequestMethod> RequestDict;

        /// <summary>
        /// Each entry fills a URI template by position from formatter; passing fewer values than
        /// the template uses makes string.Format throw FormatException.
        /// </summary>
        public delegate Uri RequestMethod(params string[] formatter);

        #region PUBLIC_METHODS
        /// <summary>
        /// Download data from remote url
        /// </summary>
        /// <param name="szUrl"></param>
        /// <returns></returns>
        public static byte[] DownloadData(string szUrl)
        {
            // SecurityProtocol is process-wide, so each call re-enables TLS 1.0 to 1.2 for every
            // later connection too; any failure, such as a bad URL or network error, yields null
            // instead of an exception.
            try
            {
                //Enable the TLS protocols
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                WebClient myWebClient = new WebClient();
                return myWebClient.DownloadData(szUrl);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Download File from remote url
        /// </summary>
        /// <param name="szUrl"></param>
        /// <param name="szFileName"></param>
        /// <returns></returns>
        public static bool DownloadFile(string szUrl, string szFileName)
        {
            // Returns false on any failure; an existing file at szFileName is overwritten by
            // WebClient.DownloadFile.
            try
            {
                //Enable the TLS protocols
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(new Uri(szUrl), szFileName);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches the ParameterizedThreadStart signature. objParams must be a string array holding
        /// the URL and then the target path, and any failure is silently dropped.
        /// </summary>
        public static void DownloadFile(object objParams)
        {
            try
            {
                //Enable the TLS protocols
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile((objParams as string[])[0], (objParams as string[])[1]);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Generate code challenge with SHA256
        /// </summary>
        /// <param name="szVerifier"> token </param>
        /// <param name="szCodeChallenge"> encoded value from szVerifier</param>
        public static void GenerateCodeChallenge(out string szVerifier, out string szCodeChallenge)
        {
            szVerifier = "";
            szCodeChallenge = "";

            // Two hyphen-free GUIDs of 32 hex digits each give a 64-character verifier.
            var szFirstGuid = Guid.NewGuid().ToString().Replace("-", "");
            var szSecondGuid = Guid.NewGuid().ToString().Replace("-", "");
            szVerifier = szFirstGuid + szSecondGuid;

            // SHA256
            SHA256Managed sHA256 = new SHA256Managed();
            // SHA-256 yields 32 bytes, which Base64 encodes as 44 characters ending in one '='.
            // Trimming it and swapping '/' and '+' leaves a 43-character base64url challenge.
            string szToken = Convert.ToBase64String(sHA256.ComputeHash(Encoding.UTF8.GetBytes(szVerifier))).TrimEnd(new char[] { '=' }).Replace("/", "_").Replace("+", "-");
            // Base64url text holds only letters, digits, '-' and '_', which UrlEncode leaves
            // unchanged.
            szCodeChallenge = System.Web.HttpUtility.UrlEncode(szToken);
        }

        /// <summary>
        /// Add anything which is related to homepage login etc ... to dictionary
        /// </summary>
        public static void InitRequestDictionary()
        {
            RequestDict = new Dictionary<RequestType, RequestMethod>();
            // Login expects client id, code challenge and style in that order. The token request
            // below expects client id, authorization code and the verifier that produced that
            // challenge.
            RequestDict[RequestType.kLogin] = delegate (string[] szFormatter) { return new Uri(string.Format("https://www.arcgis.com/sharing/oauth2/authorize?response_type=code&redirect_uri=urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob&client_id={0}&code_challenge={1}&code_challenge_method=S256&locale=zh-CN&locale=en-US&style={2}", szFormatter)); };
            RequestDict[RequestType.kRequestToken] = delegate (string[] szFormatter) { return new Uri(string.Format("https://www.arcgis.com/sharing/oauth2/token?client_id={0}&grant_type=authorization_code&redirect_uri=urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob&code={1}&code_verifier={2}", szFormatter)); };
            RequestDict[RequestType.kRequestRefreshToken] = delegate (string[] szFormatter) { return new Uri(string.Format("https://www.arcgis.com/sharing/oauth2/token?client_id={0}&grant_type=refresh_token&refresh_token={1}", szFormatter)); };
            RequestDict[RequestType.kRequestWebFeature] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}?f=json", szFormatter)); };
            RequestDict[RequestType.kRequestWebFeatureWithToken] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}?f=json&token={1}", szFormatter)); };
            RequestDict[RequestType.kQueryLayerById] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}/{1}?f=json", szFormatter)); };
            RequestDict[RequestType.kQueryLayerByIdWithToken] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}/{1}?f=json&token={2}", szFormatter)); };
            // Map export takes seven values: service URL, bbox, bbox spatial reference, size,
            // image spatial reference, format and transparency. Identify below takes ten.
            RequestDict[RequestType.kRequestMapImage] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}/export?f=json&bbox={1}&bboxSR={2}&size={3}&dpi=96&imageSR={4}&format={5}&transparent={6}", szFormatter)); };
            RequestDict[RequestType.kRequestMapIdentify] = delegate (string[] szFormatter) { return new Uri(string.Format("{0}/identify?geometryType={1}&geometry={2}&tolerance={3}&mapExtent={4}&imageDisplay={5}&returnGeometry={6}&layers={7}&SR={8}&f={9}", szFormatter)); };
        }

        /// <summary>
        /// Returns true only when a response arrived and its body was read; result then holds the
        /// status code and the UTF-8 body. On false, result keeps its defaults of an empty body and
        /// NotFound. HttpWebRequest throws WebException for error statuses, so those also come back
        /// as false.
        /// </summary>
        public static bool WebRequestInvoke(HttpRequestParameters param, out HttpResponseResult result)
        {
            result = new HttpResponseResult();

            try
            {
                using (var res = WebRequestResponse(param))
                {
                    if (res == null)
                        return false;

                    result.StatusCode = res.StatusCode;

                    using (var resStream = res.GetResponseStream())
                    {
                        using (var resStreamReader = new StreamReader(resStream, Encoding.UTF8))
                            result.Body = resStreamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null on WebException, which covers timeouts, connection failures and error
        /// status codes. Other exceptions, such as the one from a null Uri, reach the caller.
        /// </summary>
        public static HttpWebResponse WebRequestResponse(HttpRequestParameters param)
        {
            try
            {
                //Enable the TLS protocols
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var request = WebRequest.Create(param.Uri) as HttpWebRequest;

                // Timeout is in milliseconds, so requests give up after five seconds. The method
                // string is the enum member name, GET or POST.
                request.Timeout = 5000;

                // Change method type
                request.Method = param.RequestMethod.ToString();
                // Accept defaults to application/json from Initialize, and a ContentLength of -1
                // below leaves the length unset.
                request.Accept = param.Accept;

                // Set contentLength
                if (param.ContentLength != -1)
                    request.ContentLength = param.ContentLength;

                //Check wether ContentType is null or not
                if (!string.IsNullOrEmpty(param.ContentType))
                    request.ContentType = param.ContentType;

                if (!string.IsNullOrEmpty(param.If_Match))
                    request.Headers.Add("If-Match", param.If_Match);

                if (!string.IsNullOrEmpty(param.X_Http_Method))
                    request.Headers.Add("X-HTTP-Method", param.X_Http_Method);

                // A fresh CookieContainer per request carries the given cookies; when Cookies is
                // null, none is attached.
                if (param.Cookies != null)
                {
                    CookieContainer container = new CookieContainer();
                    container.Add(param.Cookies);
                    request.CookieContainer = container;
                }
                // The body is written last because HttpWebRequest headers and properties cannot
                // change once the request stream is open. StreamWriter writes it as UTF-8.
                if (!string.IsNullOrEmpty(param.Body))
                    using (var swt = new StreamWriter(request.GetRequestStream()))
                        swt.Write(param.Body);

                return request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Defaults to an empty body and NotFound, which is what callers see when a request fails.
        /// </summary>
        public class HttpResponseResult
        {
            public HttpResponseResult()
            {
                Body = "";
                StatusCode = HttpStatusCode.NotFound;
            }

            public HttpStatusCode StatusCode { get; set; }
            public string Body { get; set; }

        }

        public class HttpRequestParameters
        {
            /// <summary>
            /// Initialize runs first, then the given cookies and method replace its defaults, so
            /// Cookies ends up null when null is passed.
            /// </summary>
            public HttpRequestParameters(CookieCollection cookies, HttpRequestMethod method = HttpRequestMethod.GET)
            {
                Initialize();
                Cookies = cookies;
                RequestMethod = method;
            }

            /// <summary>
            /// Initial all parameters
            /// </summary>
            private void Initialize()
            {
                Accept = "application/json";
                Cookies = new CookieCollection();
                Body = "";
                BinaryBody = null;
                // -1 marks ContentLength as not set for WebRequestResponse.
                ContentLength = -1;
                Uri = null;
                RequestMethod = HttpRequestMethod.GET;
                ContentType = "";
                If_Match = "";
                X_Http_Method = "";
            }

            public string Accept { get; set; }
            public CookieCollection Cookies { get; set; }
            public string Body { get; set; }
            public byte[] BinaryBody { get; set; }
            public int ContentLength { get; set; }
            public Uri Uri { get; set; }
            public HttpRequestMethod RequestMethod { get; set; }
            public string ContentType { get; set; }
            public string If_Match { get; set; }
            public string X_Http_Method { get; set; }
        }

        /// <summary>
        /// Maps an error payload whose details sit under a JSON "error" object.
        /// </summary>
        public class AuthorizeError
        {
            [JsonProperty("error")]
            public ErrorDetail ErrorDetails { get; set; }

            public class ErrorDetail
            {
                [JsonProperty("code")]
                public int Code { get; set; }

                [JsonProperty("error")]
                public string Error { get; set; }

                [JsonProperty("error_description")]
                public string ErrorDescription { get; set; }

                [JsonProperty("message")]
                public string Message { get; set; }
            }
        }

        /// <summary>
        /// Maps a successful token response. The XmlElement names let XmlSerializer write and read
        /// the same object using the JSON field names.
        /// </summary>
        public class AuthorizeSuccessed
        {
            [JsonProperty("access_token")]
            [XmlElement("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("expires_in")]
            [XmlElement("expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty("username")]
            [XmlElement("username")]
            public string Username { get; set; }

            [JsonProperty("ssl")]
            [XmlElement("ssl")]
            public bool SSL { get; set; }

            [JsonProperty("refresh_token")]
            [XmlElement("refresh_token")]
            public string RefreshToken { get; set; }

            [JsonProperty("refresh_token_expires_in")]
            [XmlElement("refresh_token_expires_in")]
            public int RefreshTokenExpiresIn { get; set; }

            [XmlElement("RequestTime")]
            public string RequestTime { get; set; }
        }
    }

}
