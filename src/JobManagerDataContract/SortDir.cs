namespace JobManagerDataContract
{
    public enum SortDir
    {
    }
}
