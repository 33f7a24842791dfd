/*
 * Comparison operators with implicit values 0 to 5; OP_EQUALS is the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum CVComparisonOperator
    {
        OP_EQUALS,
        OP_LESS,
        OP_LESSOREQ,
        OP_MORE,
        OP_MOREOREQ,
        OP_UNKNOWN
    }
}
