namespace IndexingMsg
{
    public enum CaseFileStatus
    {
        EActive = 1
    }
}
