namespace IndexingMsg
{
    public enum IdxFileFlags
    {
    }
}
