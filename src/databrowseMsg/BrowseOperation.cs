namespace databrowseMsg
{
    public enum BrowseOperation
    {
    }
}
