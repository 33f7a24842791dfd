/*
 * Fetches preview URLs over HTTP and converts the results. GetResponseString and
 * GetResponseAsBytes both call Fetch, which returns a response only for a success status and
 * otherwise returns null with errorInfo set; both dispose the response after reading its body. One
 * static HttpClient serves every call, and each call blocks on the async API through
 * GetAwaiter().GetResult().
 */
using System;
using System.Net.Http;
using System.Text;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    /// <summary>Fetches preview and thumbnail responses from the index server.</summary>
    public static class Utils
    {
        /// <summary>
        /// Reused across calls because HttpClient is built for sharing; creating one per request
        /// can exhaust sockets.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public static string GetUTF8String(string value)
        {
            // Round-trips through UTF-8: valid text comes back unchanged, and unpaired surrogates
            // come back as U+FFFD.
            return value == null ? null : Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(value));
        }

        public static string GetURLEncdodedString(string value)
        {
            // Percent-encodes every character outside the unreserved set, so a space becomes %20
            // and & becomes %26.
            return value == null ? null : Uri.EscapeDataString(value);
        }

        public static string GetResponseString(PreviewURL url, ref string errorInfo, ref string contentType)
        {
            using (HttpResponseMessage response = Fetch(url, ref errorInfo))
            {
                // On failure, contentType keeps the caller's value; a response without a
                // Content-Type header sets it to empty, not null.
                if (response == null)
                    return null;
                contentType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        public static byte[] GetResponseAsBytes(PreviewURL url, ref string errorInfo)
        {
            using (HttpResponseMessage response = Fetch(url, ref errorInfo))
                return response?.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        /// <summary>The image a full-image preview response carries base64-encoded; null if it carries none.</summary>
        public static byte[] getBinaryStream(string previewString, string documentId, string fileName)
        {
            if (string.IsNullOrWhiteSpace(previewString))
                return null;
            try
            {
                return Convert.FromBase64String(previewString.Trim());
            }
            catch (FormatException)
            {
                // Text that is not base64 is logged at level 1 and returns null, the same result
                // as a blank preview.
                GlobalInitializer.getLogger().DebugLvl("Utils:getBinaryStream", 1, "Preview of document [{0}], file [{1}] is not an image", documentId, fileName);
                return null;
            }
        }

        /// <summary>
        /// GETs the URL with its security filter as a filter query; a strictly secured URL without a
        /// filter is refused. Null, with errorInfo set, on failure.
        /// </summary>
        private static HttpResponseMessage Fetch(PreviewURL url, ref string errorInfo)
        {
            if (url == null || string.IsNullOrEmpty(url.url))
            {
                errorInfo = "No preview URL";
                return null;
            }
            string target = url.url;
            // The filter is URL-encoded as fq and joined with & if the URL already has a query, or
            // ? if not: "/select?q=x" with filter "a b" gives "/select?q=x&fq=a%20b".
            if (!string.IsNullOrEmpty(url.securityFilter))
                target += (target.Contains("?") ? "&" : "?") + "fq=" + GetURLEncdodedString(url.securityFilter);
            else if (url.securedStrictly)
            {
                // securedStrictly matters only when there is no filter; with a filter, the URL is
                // fetched whatever the flag.
                errorInfo = "No security filter for a strictly secured preview";
                return null;
            }
            try
            {
                HttpResponseMessage response = client.GetAsync(target).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                    return response;
                // A non-success response is disposed here and reported as the target and its
                // numeric status, such as 404.
                errorInfo = string.Format("{0} returned {1}", target, (int)response.StatusCode);
                response.Dispose();
            }
            catch (Exception e)
            {
                errorInfo = e.Message;
            }
            return null;
        }

        /// <summary>The Unix-time helpers (Pelvevel.Utils.Helpers) as the Teams criteria reach them.</summary>
        public static class Helpers
        {
            public static string DateTimeToUnixTimeAsString(DateTime time) => Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(time);
        }
    }
}
