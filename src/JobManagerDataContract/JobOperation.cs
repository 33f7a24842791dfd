namespace JobManagerDataContract
{
    public enum JobOperation
    {
    }
}
