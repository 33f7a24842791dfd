namespace AppMsg
{
    public class GenericActivateSummary
    {
        public int totalCount;
        public int totalOpenRequests;
        public int totalNewRequests;
        public int totalCustodians;
        public long totalEmails;
        public long totalSizeOfFiles;
    }
}
