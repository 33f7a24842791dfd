/*
 * One flag at 1, so an unset value, 0, carries no named flag.
 */
namespace IndexingMsg
{
    public enum IdxFileFlags
    {
        FFL_DELETED = 1
    }
}
