namespace CommonDataContract
{
    public enum OperationType
    {
    }
}
