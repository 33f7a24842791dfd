/*
 * Black list operations; ADD, the only member, is 0.
 */
namespace AppMsg.InfoRetrieval
{
    public enum BlackListOperation
    {
        ADD
    }
}
