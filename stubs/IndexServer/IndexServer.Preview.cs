// Stand-in for the index server's preview handler (/viewsourceservlet): the stored preview of a document; and its
// search-and-update handler (an update carrying SEARCH_PARAMS): the tag ids of the message added to the documents found; and
// the preview service's preview and analysis requests (/genPreview/home, /doAnalysis/home: PreviewService.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        /// <summary>Answers the preview and search-and-update handlers; false for any other request.</summary>
        private bool ServePart(HttpListenerContext http, List<string> segments, NameValueCollection query, string content)
        {
            if (segments.LastOrDefault() == "viewsourceservlet")
                ViewSource(http, segments.Count == 2 ? new[] { GetCore(segments[0], false) }.Where(c => c != null) : cores.Values, query);
            else if (segments.Count == 2 && segments[1] == "update" && query["SEARCH_PARAMS"] != null && GetCore(segments[0], false) != null)
                SearchAndUpdate(http, GetCore(segments[0], false), query, content);
            else if (segments.Count == 2 && segments[1] == "home" && (segments[0] == "genPreview" || segments[0] == "doAnalysis"))
                Reply(http, segments[0] == "genPreview" ? GeneratePreview(JObject.Parse(content)) : Analyse(JObject.Parse(content)));
            else
                return false;
            return true;
        }

        /// <summary>
        /// One page (ROWS from the CURSOR_MARK offset, "*" is 0) of the documents the q and fq of SEARCH_PARAMS find gets
        /// the message's tag ids added to TAGID; answers numFound, updatedRows and the next cursor mark.
        /// </summary>
        private static void SearchAndUpdate(HttpListenerContext http, SolrCore core, NameValueCollection query, string content)
        {
            NameValueCollection search = System.Web.HttpUtility.ParseQueryString(query["SEARCH_PARAMS"]);
            List<string> tagIds = XElement.Parse(content).Descendants("tagIds").Elements().Select(e => e.Value).ToList();
            List<JObject> hits = core.Search(search["q"], search.GetValues("fq") ?? new string[0], core.UniqueKey + " asc");
            int start = query["CURSOR_MARK"] == "*" ? 0 : int.Parse(query["CURSOR_MARK"] ?? "0");
            List<JObject> page = hits.Skip(start).Take(int.Parse(query["ROWS"] ?? "10")).ToList();
            foreach (JObject doc in page)
                core.Add(new JObject { [core.UniqueKey] = doc[core.UniqueKey], ["TAGID"] = new JObject { ["add-distinct"] = new JArray(tagIds) } });
            Reply(http, new JObject { ["responseHeader"] = new JObject { ["status"] = 0 }, ["numFound"] = hits.Count, ["updatedRows"] = page.Count,
                ["nextCursorMark"] = (start + page.Count).ToString() });
        }

        private static void Reply(HttpListenerContext http, JObject answer)
        {
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            http.Response.ContentType = "application/json; charset=utf-8";
            http.Response.ContentLength64 = body.Length;
            http.Response.OutputStream.Write(body, 0, body.Length);
            http.Response.Close();
        }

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
                    content = "<html><head><title>" + WebUtility.HtmlEncode(doc["FILE_NAME"] == null ? docId : SolrQuery.Text(doc["FILE_NAME"])) + "</title></head><body>" + content + "</body></html>";
                body = Encoding.UTF8.GetBytes(content);
            }
            http.Response.ContentType = type + "; charset=utf-8";
            http.Response.ContentLength64 = body.Length;
            http.Response.OutputStream.Write(body, 0, body.Length);
            http.Response.Close();
        }
    }
}
