/*
 * Index engine type enum; INDEXING_V2 is its only member.
 */
namespace AppMsg
{
    public enum IdxDbEngineType
    {
        INDEXING_V2
    }
}
