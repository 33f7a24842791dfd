/*
 * Writes each report document as one CSV line through the ReportWriter base. Unless set
 * beforehand, the first WriteDocument fixes Headers from the kept field names, and OnOpen writes
 * that header line at the top of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// CSV report: the header line opens every file; excluded columns (by index) are left out.
    /// </summary>
    public class csvWriter : ReportWriter
    {
        public string Headers;
        public int[] ExcludeColumns;

        public csvWriter(string directory, string name) : base(directory, name)
        {
        }

        protected override string Extension
        {
            get { return ".csv"; }
        }

        public override void WriteDocument(JObject doc, IList<string> fields)
        {
            // ExcludeColumns holds positions in fields, e.g. fields [a, b, c] with {1} keeps [a,
            // c]; a null array keeps them all.
            List<string> columns = fields.Where((f, i) => ExcludeColumns == null || !ExcludeColumns.Contains(i)).ToList();
            if (Headers == null)
            {
                // Only the first document sets Headers, so later documents with other fields leave
                // the header unchanged.
                Headers = String.Join(",", columns.Select(Escape));
            }
            WriteLine(String.Join(",", columns.Select(f => Escape(Value(doc, f)))));
        }

        protected override void OnOpen(StreamWriter file)
        {
            // When Headers is null or empty, no header line is written.
            if (!String.IsNullOrEmpty(Headers))
            {
                file.WriteLine(Headers);
            }
        }

        private static string Escape(string value)
        {
            // Quotes are doubled and the value wrapped, e.g. say "hi" becomes "say ""hi""".
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
