using System;
using System.Collections.Generic;
using System.IO;
using DM2WebLib;
using Newtonsoft.Json.Linq;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Writes exported documents to report files in a folder, starting a new file (name_2, name_3, ...)
    /// when one holds MaxLines lines; a negative MaxLines means no limit.
    /// </summary>
    public abstract class ReportWriter
    {
        private readonly string directory;
        private readonly string name;
        private StreamWriter writer;
        private long lines;

        public long MaxLines = -1;
        public bool TransformFields = true;
        public Dictionary<string, ValueConverter.ValueConverterInput> ConvertFields;
        public List<string> WrittenFiles = new List<string>();

        protected ReportWriter(string directory, string name)
        {
            this.directory = directory;
            this.name = name;
        }

        protected abstract string Extension { get; }

        public abstract void WriteDocument(JObject doc, IList<string> fields);

        public void WriteLine(string line)
        {
            if (writer == null || (MaxLines > 0 && lines >= MaxLines))
            {
                Open();
            }
            writer.WriteLine(line);
            lines++;
        }

        public void Close()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }

        /// <summary>
        /// Called with each new file, before its first line.
        /// </summary>
        protected virtual void OnOpen(StreamWriter file)
        {
        }

        /// <summary>
        /// A field's value as text, through the field's converter when values are transformed.
        /// </summary>
        protected string Value(JObject doc, string field)
        {
            JToken token = doc[field];
            object value = token is JArray array ? String.Join(",", array) : token is JValue plain ? plain.Value : null;
            ValueConverter.ValueConverterInput converter = null;
            if (TransformFields && ConvertFields != null && ConvertFields.TryGetValue(field, out converter) && converter?.convert != null)
            {
                return converter.convert(value, converter.converterInput);
            }
            return value == null ? String.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private void Open()
        {
            Close();
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, name + (WrittenFiles.Count == 0 ? String.Empty : "_" + (WrittenFiles.Count + 1)) + Extension);
            writer = new StreamWriter(path, false);
            WrittenFiles.Add(path);
            lines = 0;
            OnOpen(writer);
        }
    }
}
