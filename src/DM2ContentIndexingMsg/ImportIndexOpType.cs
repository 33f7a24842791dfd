namespace DM2ContentIndexingMsg
{
    public enum ImportIndexOpType
    {
        Abort,
        End,
        IMPORT_TO_DISK,
        INITIATE,
        MERGE,
        Resume,
        RESUME,
        Start
    }
}
