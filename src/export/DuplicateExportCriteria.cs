/*
 * Statistics export of the duplicate items report; it keeps all of the base export criteria and
 * changes only the summary text, which gets its own title.
 */
using System.Text;
using ExportResultsInput = Pelvevel.InfoRetrieval.ExportResultsInput;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Statistics export of file type 11: the duplicate items report.
    /// </summary>
    public class DuplicateExportCriteria : FLAExportCriteria
    {
        public DuplicateExportCriteria(ExportResultsInput expInput) : base(expInput) { }

        /// <summary>
        /// Puts a title line and an underline of equals signs above the base summary, which follows
        /// unchanged.
        /// </summary>
        protected override string GetSummaryInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Duplicate items report summary");
            sb.AppendLine("==============================");
            sb.Append(base.GetSummaryInfo());
            return sb.ToString();
        }
    }
}
