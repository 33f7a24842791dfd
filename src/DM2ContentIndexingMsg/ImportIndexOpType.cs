namespace DM2ContentIndexingMsg
{
    public enum ImportIndexOpType
    {
        // Two operations, each under the names of the paths: SearchImpl builds the source search for MERGE and IMPORT_TO_DISK,
        // the criteria need it for INITIATE and RESUME, the handler builds the merge for Start and Resume.
        MERGE,
        Start = MERGE,
        INITIATE = MERGE,
        Resume,
        RESUME = Resume,
        Abort,
        End,
        IMPORT_TO_DISK = Resume
    }
}
