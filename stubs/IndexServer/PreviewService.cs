// Stand-in for the content preview service's highlighting (/genPreview/PreviewHighlight) on the index-server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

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
    }
}
