namespace databrowseMsg
{
    public enum DataType
    {
    }
}
