namespace JobManagerDataContract
{
    public enum JobListScope
    {
    }
}
