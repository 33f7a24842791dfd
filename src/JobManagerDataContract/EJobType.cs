namespace JobManagerDataContract
{
    public enum EJobType
    {
    }
}
