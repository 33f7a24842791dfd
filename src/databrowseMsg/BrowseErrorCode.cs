namespace databrowseMsg
{
    public enum BrowseErrorCode
    {
    }
}
