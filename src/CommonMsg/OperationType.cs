namespace CommonMsg
{
    public enum OperationType
    {
    }
}
