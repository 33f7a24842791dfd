/*
 * Every request builder here feeds an HttpReq (url, query parameters, headers, body, timeout and
 * logging switches) into Send, which returns an HttpResp with status, body, error text and elapsed
 * time. Send picks one of two static clients. Both send the process's default credentials, and one
 * also offers client certificates. Their own timeouts are disabled, so each request's cancellation
 * token sets the limit. The string helpers wrap these calls and copy error text out through Body,
 * while the query-string helpers flatten multi-valued collections into name=value pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using DM2WebLib.Utils;
using Newtonsoft.Json;

namespace DM2WebLib
{
    /// <summary>
    /// HTTP calls of the web back end (index servers, REST services) over one shared HttpClient.
    /// The string helpers return the response body and report failures (transport errors and
    /// non-success statuses) in their error argument instead of throwing.
    /// </summary>
    public static class HttpUtil
    {
        public enum HttpReqMethods
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        public enum HttpStatusCodes
        {
            OK = 200
        }

        /// <summary>
        /// Unset fields mean no query, no headers and the default timeout. A null body posts as
        /// empty text, but HttpDelete then sends no body at all.
        /// </summary>
        public class HttpReq
        {
            public string inputUrl;
            /// <summary>
            /// Appended to the url as a query string, except in HttpPostCollection, which sends
            /// these pairs as the form body instead.
            /// </summary>
            public NameValueCollection urlParams;
            /// <summary>
            /// A name holding several values goes out once, with its values joined by commas, as
            /// the collection's indexer returns them.
            /// </summary>
            public NameValueCollection headerParams;
            public string bodyData;
            /// <summary>
            /// Media type of a string body, text/plain when empty. The body itself is encoded as
            /// UTF-8.
            /// </summary>
            public string contentType;
            public bool logReq;
            public bool logResp;
            /// <summary>
            /// When set, a failure keeps and logs only the exception message, not the full
            /// exception text with its stack.
            /// </summary>
            public bool supressExceptionStack;
            /// <summary>
            /// When set, Send returns once headers arrive and leaves responseString null. It hands
            /// the undisposed HttpResponseMessage over in responseObject, which the caller then
            /// must dispose.
            /// </summary>
            public bool getResponseAsStream;
            /// <summary>Milliseconds; 0 takes the default.</summary>
            public int timeOut;
            /// <summary>Offer the machine's client certificate when an HTTPS server asks for one.</summary>
            public bool renegotiateClientCertificateHTTPS;
        }

        public class HttpResp
        {
            /// <summary>
            /// ServiceUnavailable (503) when the request failed before any status arrived, for
            /// example on a timeout.
            /// </summary>
            public HttpStatusCode statusCode;
            /// <summary>
            /// Kept even for error statuses. Null for stream responses and for transport failures.
            /// </summary>
            public string responseString;
            /// <summary>
            /// Set both for a thrown exception and for a non-success status, so its emptiness is
            /// what Body tests.
            /// </summary>
            public string exceptionStr;
            public Exception exception;
            public long elapsedTimeInMilliSeconds;
            /// <summary>The HttpResponseMessage itself where the request asked for the response as a stream.</summary>
            public object responseObject;
        }

        private const string Source = "HttpUtil";
        /// <summary>
        /// UseDefaultCredentials answers authentication challenges with the running account's
        /// credentials. The infinite timeout leaves the limit to each request's cancellation token.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true }) { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Same settings, but Automatic lets the handler offer available client certificates.
        /// Chosen when renegotiateClientCertificateHTTPS is set.
        /// </summary>
        private static readonly HttpClient certificateClient = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true, ClientCertificateOptions = ClientCertificateOption.Automatic }) { Timeout = Timeout.InfiniteTimeSpan };

        public static int GetDefaultPingTimeOut
        {
            get { return dmConf.GetGenericIntVal("HttpPingTimeoutInMS", 30000); }
        }

        private static int DefaultTimeOut
        {
            // 600000 ms (10 minutes) is the default handed to the lookup. It is used whenever
            // HttpReq.timeOut is 0 or negative.
            get { return dmConf.GetGenericIntVal("HttpTimeoutInMS", 10 * 60 * 1000); }
        }

        public static HttpResp HttpGet(HttpReq req)
        {
            return Send(HttpMethod.Get, req, ConstructGetUri(req.inputUrl, req.urlParams), null);
        }

        public static HttpResp HttpDelete(HttpReq req)
        {
            // Content is attached only when bodyData is non-null, so a plain DELETE carries no
            // body.
            return Send(HttpMethod.Delete, req, ConstructGetUri(req.inputUrl, req.urlParams), req.bodyData == null ? null : StringContent(req));
        }

        /// <summary>Posts the url parameters as a form.</summary>
        public static HttpResp HttpPostCollection(HttpReq req)
        {
            // Each value becomes its own form pair: key a with values 1 and 2 posts a=1&a=2.
            // contentType is ignored because FormUrlEncodedContent sets its own type.
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            if (req.urlParams != null)
                foreach (string key in req.urlParams.AllKeys)
                    foreach (string value in req.urlParams.GetValues(key) ?? new string[0])
                        form.Add(new KeyValuePair<string, string>(key, value));
            return Send(HttpMethod.Post, req, req.inputUrl, new FormUrlEncodedContent(form));
        }

        public static HttpResp HttpPostString(HttpReq req)
        {
            return Send(HttpMethod.Post, req, ConstructGetUri(req.inputUrl, req.urlParams), StringContent(req));
        }

        public static HttpResp HttpPutString(HttpReq req)
        {
            return Send(HttpMethod.Put, req, ConstructGetUri(req.inputUrl, req.urlParams), StringContent(req));
        }

        private static HttpContent StringContent(HttpReq req)
        {
            // StringContent adds a charset, so application/json goes out as application/json;
            // charset=utf-8.
            return new StringContent(req.bodyData ?? string.Empty, Encoding.UTF8, string.IsNullOrEmpty(req.contentType) ? "text/plain" : req.contentType);
        }

        private static HttpResp Send(HttpMethod method, HttpReq req, string url, HttpContent content)
        {
            HttpResp resp = new HttpResp();
            if (req.logReq)
                LogUtil.getLogger().DebugLvl(Source, 1, "{0} [{1}] body [{2}]", method, url, GetUnformattedPrintString(req.bodyData));
            HttpResponseMessage message = null;
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Disposing the request also disposes its content. The token source cancels
                // SendAsync after the timeout, which reaches the catch as a TaskCanceledException.
                using (HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content })
                using (CancellationTokenSource cts = new CancellationTokenSource(req.timeOut > 0 ? req.timeOut : DefaultTimeOut))
                {
                    // Content headers such as Content-Type are refused by the request header
                    // collection, so a body's type belongs in contentType.
                    if (req.headerParams != null)
                        foreach (string key in req.headerParams.AllKeys)
                            request.Headers.TryAddWithoutValidation(key, req.headerParams[key]);
                    // ResponseHeadersRead returns before the body is buffered, so the caller can
                    // stream it. Otherwise the whole body is read within the timeout.
                    HttpCompletionOption option = req.getResponseAsStream ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead;
                    message = (req.renegotiateClientCertificateHTTPS ? certificateClient : client).SendAsync(request, option, cts.Token).GetAwaiter().GetResult();
                    resp.statusCode = message.StatusCode;
                    if (req.getResponseAsStream)
                    {
                        // This return still runs finally, which records the elapsed time but skips
                        // disposal. The logResp logging below is not reached.
                        resp.responseObject = message;
                        return resp;
                    }
                    resp.responseString = message.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // A non-success status is not thrown. For example, 404 gives exceptionStr
                    // "<url> returned 404 (Not Found)", while responseString keeps the server's
                    // body.
                    if (!message.IsSuccessStatusCode)
                        resp.exceptionStr = string.Format("{0} returned {1} ({2})", url, (int)message.StatusCode, message.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                // A status already received is kept; 503 is reported only when none arrived.
                resp.statusCode = resp.statusCode == 0 ? HttpStatusCode.ServiceUnavailable : resp.statusCode;
                resp.exception = e;
                resp.exceptionStr = req.supressExceptionStack ? e.Message : e.ToString();
                // Failures are logged at level 1 whether or not logReq or logResp is set.
                LogUtil.getLogger().DebugLvl(Source, 1, "{0} [{1}] failed: {2}", method, url, resp.exceptionStr);
            }
            finally
            {
                resp.elapsedTimeInMilliSeconds = watch.ElapsedMilliseconds;
                // Buffered responses are disposed here. A stream response now belongs to the
                // caller.
                if (!req.getResponseAsStream && message != null)
                    message.Dispose();
            }
            if (req.logResp)
                LogUtil.getLogger().DebugLvl(Source, 1, "{0} [{1}] returned {2} [{3}]", method, url, resp.statusCode, GetUnformattedPrintString(resp.responseString));
            return resp;
        }

        private static string Body(HttpResp resp, ref string errorResp)
        {
            // Only a non-empty error overwrites errorResp, so a success leaves the caller's value.
            // This is why the out overloads clear it first.
            if (!string.IsNullOrEmpty(resp.exceptionStr))
                errorResp = resp.exceptionStr;
            return resp.responseString;
        }

        public static string Get(string url, ref string errorResp, bool logReq = false, bool logResp = false)
        {
            return Body(HttpGet(new HttpReq { inputUrl = url, logReq = logReq, logResp = logResp }), ref errorResp);
        }

        public static string Get(string url, out string errorResp)
        {
            errorResp = string.Empty;
            return Get(url, ref errorResp);
        }

        public static string Get(string url, NameValueCollection urlParams, ref string errorResp, bool logReq = false)
        {
            return Body(HttpGet(new HttpReq { inputUrl = url, urlParams = urlParams, logReq = logReq }), ref errorResp);
        }

        public static string Get(string url, NameValueCollection urlParams, out string errorResp)
        {
            errorResp = string.Empty;
            return Get(url, urlParams, ref errorResp);
        }

        public static string Post(string url, string data, string contentType, ref string errorResp, bool logReq = false, bool logResp = false)
        {
            return Body(HttpPostString(new HttpReq { inputUrl = url, bodyData = data, contentType = contentType, logReq = logReq, logResp = logResp }), ref errorResp);
        }

        /// <summary>
        /// Posts with the caller's token in an Authtoken header, unless the body itself carries the
        /// caller's identity; respContentType is the response type asked for (Accept).
        /// </summary>
        public static string Post(string url, string data, string contentType, out string errorResp, bool renegotiateClientCertificateHTTPS, bool requestBodyHasIdent, string token = null, string respContentType = null)
        {
            NameValueCollection headers = new NameValueCollection();
            // No token header when requestBodyHasIdent is true, since the body then identifies the
            // caller.
            if (!requestBodyHasIdent && !string.IsNullOrEmpty(token))
                headers.Add("Authtoken", token);
            if (!string.IsNullOrEmpty(respContentType))
                headers.Add("Accept", respContentType);
            errorResp = string.Empty;
            return Body(HttpPostString(new HttpReq { inputUrl = url, bodyData = data, contentType = contentType, headerParams = headers, renegotiateClientCertificateHTTPS = renegotiateClientCertificateHTTPS }), ref errorResp);
        }

        public static string Post(string url, string data, string contentType = null, string token = null, string respContentType = null)
        {
            // The error text is discarded, so a failure shows only as a null body or as the
            // server's error body.
            return Post(url, data, contentType, out string errorResp, false, false, token, respContentType);
        }

        public static string Delete(string url, ref string errorResp)
        {
            return Body(HttpDelete(new HttpReq { inputUrl = url }), ref errorResp);
        }

        /// <summary>True when the url answers 200 within the ping timeout.</summary>
        public static bool PingCheck(string url)
        {
            // Any status other than 200 counts as unreachable, and so does a timeout; even 204
            // does.
            return HttpGet(new HttpReq { inputUrl = url, timeOut = GetDefaultPingTimeOut, supressExceptionStack = true }).statusCode == HttpStatusCode.OK;
        }

        /// <summary>Joins two url parts with exactly one slash between them.</summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(baseUrl))
                return relativeUrl;
            if (string.IsNullOrEmpty(relativeUrl))
                return baseUrl;
            return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }

        public static string ConstructGetUri(string url, NameValueCollection urlParams)
        {
            if (urlParams == null || urlParams.Count == 0)
                return url;
            return url + (url.Contains("?") ? "&" : "?") + ToQueryString(urlParams);
        }

        /// <summary>name=value pairs joined by '&amp;', names and values url-encoded; repeated names repeat.</summary>
        public static string ToQueryString(this NameValueCollection collection)
        {
            // GetValues returns null for a key added only with null values, so such a key is
            // dropped.
            return string.Join("&", collection.AllKeys.SelectMany(key => (collection.GetValues(key) ?? new string[0])
                .Select(value => HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value))));
        }

        /// <summary>As ToQueryString, with the values encoded as url path parts (spaces as %20).</summary>
        public static string ToQueryStringUrlPathEncoding(NameValueCollection collection)
        {
            return string.Join("&", collection.AllKeys.SelectMany(key => (collection.GetValues(key) ?? new string[0])
                .Select(value => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? string.Empty))));
        }

        public static string ToQueryString(List<KeyValuePair<string, List<string>>> pairs)
        {
            return ToQueryString(ToCollection(pairs));
        }

        public static string ToQueryStringUrlPathEncoding(List<KeyValuePair<string, List<string>>> pairs)
        {
            return ToQueryStringUrlPathEncoding(ToCollection(pairs));
        }

        /// <summary>
        /// A key with n values yields n pairs. A key with an empty list is left out.
        /// </summary>
        private static NameValueCollection ToCollection(List<KeyValuePair<string, List<string>>> pairs)
        {
            NameValueCollection collection = new NameValueCollection();
            foreach (KeyValuePair<string, List<string>> pair in pairs)
            {
                foreach (string value in pair.Value)
                {
                    collection.Add(pair.Key, value);
                }
            }
            return collection;
        }

        /// <summary>The text on one line, for a log line.</summary>
        public static string GetUnformattedPrintString(string text)
        {
            // CR and LF each become a space, so "a\r\nb" logs as "a  b". Null and empty text are
            // returned unchanged.
            return string.IsNullOrEmpty(text) ? text : text.Replace("\r", " ").Replace("\n", " ");
        }

        public static string JsonSerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
