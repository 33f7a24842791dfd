/*
 * One status, EActive, at 0, so unset values read as EActive.
 */
namespace IndexingMsg
{
    public enum CaseFileStatus
    {
        EActive = 0
    }
}
