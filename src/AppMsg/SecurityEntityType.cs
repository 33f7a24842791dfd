namespace AppMsg
{
    public enum SecurityEntityType
    {
    }
}
