namespace JobManagerDataContract
{
    public enum JobListCategory
    {
    }
}
