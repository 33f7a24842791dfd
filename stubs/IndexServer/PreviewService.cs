// Stand-in for the content preview service on the index-server stand-in: highlighting (/genPreview/PreviewHighlight), the preview
// (and search text) of a restored item (/genPreview/home) and its PDF, plain or redacted (/doAnalysis/home).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        /// <summary>The preview file the form names (filename), each of its keywords (space-separated) marked as highlighted; redaction blacks them out.</summary>
        private static string Preview(string mode, string form)
        {
            if (mode != "PreviewHighlight")
                throw new ArgumentException("No preview mode " + mode);
            Dictionary<string, string> fields = Regex.Matches(form, "name=\"?([^\";\\r\\n]+)\"?[^\\r\\n]*\\r\\n(?:[^\\r\\n]+\\r\\n)*\\r\\n(.*?)\\r\\n--", RegexOptions.Singleline)
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            string marker = fields.TryGetValue("enableRedaction", out string redact) && bool.Parse(redact) ? "<span class=\"redacted\">{0}</span>" : "<em class=\"highlight\">{0}</em>";
            string text = File.ReadAllText(fields["filename"]);
            foreach (string keyword in fields["keywords"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                text = Regex.Replace(text, Regex.Escape(keyword), m => string.Format(marker, m.Value), RegexOptions.IgnoreCase);
            return text;
        }

        /// <summary>
        /// The preview (an HTML page of the text) of the request's RestoredItemPath written into its OutputDir (made where missing), with the text as search
        /// text for ExtractionMode 8 (preview and search text); 64 (a new request's full preview) and 4 ask for the preview alone. Answers the paths.
        /// </summary>
        private static JObject GeneratePreview(JObject request)
        {
            int mode = (int)request["ExtractionMode"];
            if (mode != 64 && mode != 4 && mode != 8)
                throw new ArgumentException("No preview extraction mode " + mode);
            string item = (string)request["RestoredItemPath"], text = Text(item), output = Path.Combine(Directory.CreateDirectory((string)request["OutputDir"]).FullName, Path.GetFileNameWithoutExtension(item));
            File.WriteAllText(output + "_preview.html", "<html><head><title>" + System.Net.WebUtility.HtmlEncode(Path.GetFileName(item)) + "</title></head><body><pre>"
                + System.Net.WebUtility.HtmlEncode(text) + "</pre></body></html>");
            if (mode == 8)
                File.WriteAllText(output + "_searchtext.txt", text);
            return new JObject { ["Success"] = true, ["PreviewPath"] = output + "_preview.html", ["SearchTextPath"] = mode == 8 ? output + "_searchtext.txt" : null };
        }

        /// <summary>
        /// The request's RestoredItemPath as a PDF (its text on one page) in its OutputDir: for ExtractionMode 2 (convert to PDF) answering the PDFFilePath property;
        /// for 32 (preview and redact) as &lt;name&gt;_REDACT.pdf with each of its KeysToReact (comma-separated, URL-encoded) blacked out, answering RedactFilePath.
        /// </summary>
        private static JObject Analyse(JObject request)
        {
            int mode = (int)request["ExtractionMode"];
            if (mode != 2 && mode != 32)
                throw new ArgumentException("No analysis mode " + mode);
            string item = (string)request["RestoredItemPath"], pdf = Path.Combine(Directory.CreateDirectory((string)request["OutputDir"]).FullName, Path.GetFileNameWithoutExtension(item) + (mode == 32 ? "_REDACT.pdf" : ".pdf"));
            string text = Text(item);
            foreach (string key in mode == 32 ? ((string)request["KeysToReact"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(WebUtility.UrlDecode) : new string[0])
                text = Regex.Replace(text, Regex.Escape(key), "[REDACTED]", RegexOptions.IgnoreCase);
            string page = "BT /F1 10 Tf 40 760 Td 12 TL" + string.Concat(Regex.Split(text.TrimEnd('\r', '\n'), "\r?\n").Select(l => " (" + Regex.Replace(l, @"[()\\]", @"\$0") + ") '")) + " ET";
            string[] objects = { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>", "<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>",
                "<</Length " + page.Length + ">>stream\n" + page + "\nendstream\n", "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>" };
            StringBuilder body = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(body.Length);
                body.Append(i + 1).Append(" 0 obj").Append(objects[i]).Append("endobj\n");
            }
            int xref = body.Length;
            body.Append("xref\n0 6\n0000000000 65535 f \n").Append(string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")))
                .Append("trailer<</Size 6/Root 1 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllText(pdf, body.ToString(), Encoding.Latin1);
            return new JObject { ["Success"] = true, ["CustomProperties"] = new JObject { ["nameValues"] = new JArray(new JObject { ["name"] = mode == 32 ? "RedactFilePath" : "PDFFilePath", ["values"] = new JArray(pdf) }) } };
        }

        /// <summary>The text of the item: of a PDF the lines Analyse wrote in it, else the file's text.</summary>
        private static string Text(string item) => !item.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? File.ReadAllText(item)
            : string.Join("\n", Regex.Matches(File.ReadAllText(item, Encoding.Latin1), @"\(((?:\\.|[^\\)])*)\) '").Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")));
    }
}
