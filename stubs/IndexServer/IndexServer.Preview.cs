// Stand-in for the index server's preview handler (/viewsourceservlet): the stored preview of a document.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        /// <summary>
        /// The document whose CONTENTID (else id) is docid, in the named core or any core, within the fq filter:
        /// its "content" as HTML with the juniper keyword (query.ANY(word)) marked, as XML for returntype=xml,
        /// or the base64 field getfield names as bytes. A document that is not found answers 404.
        /// </summary>
        private static void ViewSource(HttpListenerContext http, IEnumerable<SolrCore> cores, NameValueCollection query)
        {
            string docId = query["docid"] ?? string.Empty;
            JObject doc = cores.SelectMany(c => c.Search("CONTENTID:\"" + docId + "\" OR id:\"" + docId + "\"", query.GetValues("fq") ?? new string[0], null)).FirstOrDefault();
            byte[] body;
            string type = "text/html";
            if (doc == null)
            {
                http.Response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("No document " + docId);
            }
            else if (!string.IsNullOrEmpty(query["getfield"]))
            {
                type = "application/octet-stream";
                body = Convert.FromBase64String(SolrQuery.Text(doc[query["getfield"]]) ?? string.Empty);
            }
            else
            {
                string content = WebUtility.HtmlEncode(string.Join(" ", SolrQuery.Values(doc, "content")));
                Match keyword = Regex.Match(query["juniper"] ?? string.Empty, @"^query\.ANY\((.+)\)$");
                if (keyword.Success && keyword.Groups[1].Value != "*")
                    content = Regex.Replace(content, Regex.Escape(WebUtility.HtmlEncode(keyword.Groups[1].Value)), m => "<b class=\"hl\">" + m.Value + "</b>", RegexOptions.IgnoreCase);
                if (query["returntype"] == "xml")
                {
                    type = "text/xml";
                    content = "<preview docid=\"" + WebUtility.HtmlEncode(docId) + "\"><content>" + content + "</content></preview>";
                }
                else
                    content = "<html><head><title>" + WebUtility.HtmlEncode(SolrQuery.Text(doc["FILE_NAME"]) ?? docId) + "</title></head><body>" + content + "</body></html>";
                body = Encoding.UTF8.GetBytes(content);
            }
            http.Response.ContentType = type + "; charset=utf-8";
            http.Response.ContentLength64 = body.Length;
            http.Response.OutputStream.Write(body, 0, body.Length);
            http.Response.Close();
        }
    }
}
