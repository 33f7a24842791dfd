using System;
using System.Net.Http;
using System.Xml;

namespace DM2WebLib.Utils
{
    public static class CVHttpUtility
    {
        /// <summary>GETs the URL (with the token as Authtoken header, when given) and parses the answer as XML.</summary>
        public static XmlDocument GetXmlDocumentFromGet(string url, string authToken, int timeoutMS)
        {
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeoutMS) })
            {
                if (!string.IsNullOrEmpty(authToken))
                    client.DefaultRequestHeaders.Add("Authtoken", authToken);
                string body = client.GetStringAsync(url).GetAwaiter().GetResult();
                XmlDocument document = new XmlDocument();
                document.LoadXml(body);
                return document;
            }
        }
    }
}
