/*
 * Sends a multipart/form-data POST through a fresh HttpClient on each call and returns the numeric
 * status. Failures are caught and reported as 0 instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    public static class RestUtil
    {
        /// <summary>Posts forms as multipart/form-data.</summary>
        public static class MultiPartForm
        {
            /// <summary>Timeout in milliseconds, shared by every caller.</summary>
            public static int RequestTimeout { get; set; } = 100000;

            /// <summary>
            /// Posts the parameters (byte arrays as file parts, anything else as text) and returns
            /// the HTTP status, with the response body in response; 0 where no answer came.
            /// </summary>
            public static int MultipartFormDataPost(string url, string userAgent, Dictionary<string, object> postParameters, ref string response)
            {
                // RequestTimeout is read at each call, so a change affects later posts. The client
                // and the form are disposed when the call returns.
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(RequestTimeout) })
                using (MultipartFormDataContent form = new MultipartFormDataContent())
                {
                    if (!string.IsNullOrEmpty(userAgent))
                        client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
                    foreach (KeyValuePair<string, object> param in postParameters)
                    {
                        byte[] bytes = param.Value as byte[];
                        // Byte arrays become file parts, with the key used as both part name and
                        // file name. Any other value is sent as its string form, with null as
                        // empty text.
                        if (bytes != null)
                            form.Add(new ByteArrayContent(bytes), param.Key, param.Key);
                        else
                            form.Add(new StringContent(Convert.ToString(param.Value) ?? string.Empty), param.Key);
                    }
                    try
                    {
                        using (HttpResponseMessage resp = client.PostAsync(url, form).GetAwaiter().GetResult())
                        {
                            // The body is read for every status, so response holds error bodies
                            // too.
                            response = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            return (int)resp.StatusCode;
                        }
                    }
                    catch (Exception e)
                    {
                        // Timeouts and connection errors land here. response keeps its earlier
                        // value and 0 is returned.
                        LogUtil.getLogger().logException("RestUtil:MultipartFormDataPost", e);
                        return 0;
                    }
                }
            }
        }
    }
}
