namespace JobManagerDataContract
{
    public class JobSummary
    {
        public int jobId;
        public string status;
    }
}
