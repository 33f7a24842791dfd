namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// What the summary file of an export tells about the search.
    /// </summary>
    public class ExportSummaryInput
    {
        public string userName;
        public string keyword;
        public string clients;
        public string appliedFilters;
        public string timezoneId;
    }
}
