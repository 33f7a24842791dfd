/*
 * One flag at 1, so the default 0 has no name.
 */
namespace IndexingMsg
{
    public enum IdxFlags
    {
        IdxFlagIsDirectory = 1
    }
}
