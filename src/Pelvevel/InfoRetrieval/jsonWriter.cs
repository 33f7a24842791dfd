/*
 * Writes each report document as one JSON object per line. The object holds every listed field
 * under its own name, with the value the base's Value gives; unlike the CSV writer, no column is
 * excluded.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// JSON report: one object per line with the exported fields.
    /// </summary>
    public class jsonWriter : ReportWriter
    {
        public jsonWriter(string directory, string name) : base(directory, name)
        {
        }

        protected override string Extension
        {
            get { return ".json"; }
        }

        public override void WriteDocument(JObject doc, IList<string> fields)
        {
            JObject line = new JObject();
            foreach (string field in fields)
            {
                line[field] = Value(doc, field);
            }
            // Formatting.None keeps the object on a single line, so each document is one line.
            WriteLine(line.ToString(Formatting.None));
        }
    }
}
