/*
 * Declares five values, NUMBER 0 through VAL_STRING 4, in written order.
 */
namespace DM2ContentIndexingMsg
{
    public enum ValueDataType
    {
        NUMBER,
        TYPE_STRING,
        VALUE_TYPE_STR,
        VAL_INT,
        VAL_STRING
    }
}
