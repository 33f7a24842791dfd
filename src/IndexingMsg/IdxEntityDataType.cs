namespace IndexingMsg
{
    public enum IdxEntityDataType
    {
    }
}
