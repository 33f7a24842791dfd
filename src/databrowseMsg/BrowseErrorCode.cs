namespace databrowseMsg
{
    public enum BrowseErrorCode
    {
        WARNING = 1,
        ERROR = 2
    }
}
