/*
 * Three report criteria built on SolrExportCriteria. FLAExportCriteria names the report after the
 * caller's export name, and its two subclasses inherit that name. AnalyticsExportCriteria and
 * CompareResultsExportCriteria each put a heading in front of the base summary text.
 * CompareResultsExportCriteria also replaces the submission step, so the base ExportStream flow
 * runs CompareResults with the stored compare request instead of a plain export. Its summary
 * heading shows the two compared time ranges, so the compare request must be set before either of
 * its overrides runs.
 */
using CvDotNetCoreStub;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Linq;
using System.Text;
using ExportResultsInput = Pelvevel.InfoRetrieval.ExportResultsInput;

namespace com.pelvevel.biz.export
{
    public class FLAExportCriteria : SolrExportCriteria
    {
        public FLAExportCriteria(ExportResultsInput expInput) : base(expInput) { }

        public override string GetReportName()
        {
            // Fallback name used when no export name was supplied; it matches the base class
            // default.
            string reportName = "AnalyticsReport";
            // Use export name to update the result set file name as well..
            if (!string.IsNullOrEmpty(exportInput.exportName))
            {
                // Characters not allowed in file names become '_', because CreateFinalWriter
                // passes this name to the CSV or JSON writer as the report file name.
                reportName = FileOperation.RemoveInvalidFileNameCharacter(exportInput.exportName, '_', true);            
            }
            return reportName;
        }
    }

    public class AnalyticsExportCriteria : FLAExportCriteria
    {
        public AnalyticsExportCriteria(ExportResultsInput expInput) : base(expInput) { }

        protected override string GetSummaryInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Analytics report summary");
            sb.AppendLine("========================");
            // The base text comes after the heading. The base returns "None" when there is no
            // summary info, so the heading is written even then.
            sb.Append(base.GetSummaryInfo());
            return sb.ToString();
        }
    }

    public class CompareResultsExportCriteria : FLAExportCriteria
    {
        private PITCompareSearchReq compareRequest;
        public CompareResultsExportCriteria(PITCompareSearchReq compareReq, ExportResultsInput expInput) : base(expInput) 
        {
            this.compareRequest = compareReq;
        }
        protected override System.IO.Stream SubmitExport()
        {            
            // ExportStream in the base class calls this; the returned stream must be an
            // ExportStream or the base throws.
            return this.sourceSearchCriteria.CompareResults(this.compareRequest, this.exportInput);
        }
        protected override string GetSummaryInfo()
        {
            StringBuilder sb = new StringBuilder();
            
            // The request holds Unix times, so all four bounds are converted before they are
            // formatted into the heading as range one VS range two.
            DateTime fromTime1 = Pelvevel.Utils.Helpers.UnixTimeToDateTime(compareRequest.timeRange1.fromTime);
            DateTime toTime1 = Pelvevel.Utils.Helpers.UnixTimeToDateTime(compareRequest.timeRange1.toTime);
            DateTime fromTime2 = Pelvevel.Utils.Helpers.UnixTimeToDateTime(compareRequest.timeRange2.fromTime);
            DateTime toTime2 = Pelvevel.Utils.Helpers.UnixTimeToDateTime(compareRequest.timeRange2.toTime);

            sb.AppendLine(String.Format("Comparsion report summary for  timeRange [{0} - {1}] VS [{2} - {3}]",
                fromTime1, toTime1, fromTime2, toTime2));


            sb.AppendLine("====================================================================================");

            // The base summary lines (user, keyword, filters, clients) follow the separator.
            sb.Append(base.GetSummaryInfo());
            return sb.ToString();
        }
    }
}
