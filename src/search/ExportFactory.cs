/*
 * Chooses which export criteria object to build for an export request. The export type picks a
 * branch, then the numeric fileType picks one of two criteria classes, each built from the same
 * input. Unsupported types throw, so a null is never returned.
 */
using com.pelvevel.biz.export;
using DM2ContentIndexingMsg;
using DM2WebLib;
using ExportResultsInput = Pelvevel.InfoRetrieval.ExportResultsInput;
using CVExportSearchType = Pelvevel.InfoRetrieval.CVExportSearchType;

namespace com.pelvevel.biz.search
{
    public class ExportFactory
    {
        public static SolrExportCriteria GetExportCriteria(ExportResultsInput expInput)
        {
            SolrExportCriteria solrExportCriteria = null;
            switch (expInput.exportType)
            {
                case CVExportSearchType.VALIDATION:

                    // Within VALIDATION, only fileType 13 selects ReviewSetExportCriteria; any
                    // other value, such as 12, falls to AnalyticsExportCriteria.
                    if (expInput.fileType == 13)
                    {
                        solrExportCriteria = new ReviewSetExportCriteria(expInput);
                    }
                    else
                    {
                        solrExportCriteria = new AnalyticsExportCriteria(expInput);
                    }
                    break;
                case CVExportSearchType.STATISTICS:
                    // Within STATISTICS, only fileType 11 yields DuplicateExportCriteria; every
                    // other value gets StatAnalyticsExportCriteria.
                    if (expInput.fileType == 11)
                    {
                        solrExportCriteria = new DuplicateExportCriteria(expInput);
                    }
                    else
                    {
                        solrExportCriteria = new StatAnalyticsExportCriteria(expInput);
                    }
                    break;

                default:
                    throw new System.Exception("Unsupported exportSearchType for export");
            }
            return solrExportCriteria;

        }        
    }
}
