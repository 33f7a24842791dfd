namespace DM2ContentIndexingMsg
{
    public enum ImportIndexOpType
    {
        // One operation under the names of one path: SearchImpl builds the source search for MERGE, the criteria need it
        // for INITIATE and RESUME, the handler builds the merge for Start and Resume.
        MERGE,
        Start = MERGE,
        INITIATE = MERGE,
        Resume,
        RESUME = Resume,
        Abort,
        End,
        IMPORT_TO_DISK
    }
}
