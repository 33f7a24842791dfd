/*
 * The options object for an export, passed with the query to IQueryLayer.Export and ExportStream.
 */
using System.Collections.Generic;
using System.IO;
using DM2WebLib;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// How search results are exported: format, fields, where the files go and how values are shown.
    /// </summary>
    public class ExportResultsInput
    {
        /// <summary>
        /// The output format. CVExportReport_csv and CVExportReport_json alias CSV and JSON, so
        /// they compare equal to them.
        /// </summary>
        public CVExportSearchWriter outputType;
        public CVExportSearchType exportType;
        public int fileType;
        public bool streamedMode;
        public bool rawMode;
        public bool getSummary;
        public string exportName;
        public string downloadGUID;
        public string downloadPath;
        /// <summary>
        /// The list of fields to export; displayFieldNames holds its own list of display names, and
        /// excludeFieldsIndex holds integer positions.
        /// </summary>
        public string[] fields;
        public string[] displayFieldNames;
        public List<int> excludeFieldsIndex;
        public ExportSummaryInput summaryInfo;
        /// <summary>
        /// Both dictionaries are keyed by field name, and each maps a field to ValueConverter
        /// input.
        /// </summary>
        public Dictionary<string, ValueConverter.ValueConverterInput> convertFields;
        public Dictionary<string, ValueConverter.ValueConverterInput> transformFields;
        public ReportWriter reportWriter;
        public StreamWriter commentsWriterfile;
    }
}
