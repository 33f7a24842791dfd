namespace IndexingMsg
{
    public enum IdxEntryCIState
    {
    }
}
