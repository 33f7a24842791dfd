namespace JobManagerDataContract
{
    public enum JobSubState
    {
    }
}
