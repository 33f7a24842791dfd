/*
 * Activate summary totals: counts are int, while the email and file-size totals are long.
 */
namespace WebReportMsg
{
    public class GenericActivateSummary
    {
        public int totalCount, totalOpenRequests, totalNewRequests, totalCustodians;
        public long totalEmails, totalSizeOfFiles;
    }
}
