/*
 * Statistics export for reports other than duplicates; it keeps the base export criteria and
 * changes only the summary text, which gets its own title.
 */
using System.Text;
using ExportResultsInput = Pelvevel.InfoRetrieval.ExportResultsInput;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Statistics export of any file type other than duplicates.
    /// </summary>
    public class StatAnalyticsExportCriteria : FLAExportCriteria
    {
        public StatAnalyticsExportCriteria(ExportResultsInput expInput) : base(expInput) { }

        /// <summary>
        /// Puts a title line and an underline of equals signs above the base summary, which follows
        /// unchanged.
        /// </summary>
        protected override string GetSummaryInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Statistics report summary");
            sb.AppendLine("=========================");
            sb.Append(base.GetSummaryInfo());
            return sb.ToString();
        }
    }
}
