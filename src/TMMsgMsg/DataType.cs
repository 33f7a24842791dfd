namespace TMMsgMsg
{
    public enum DataType
    {
    }
}
