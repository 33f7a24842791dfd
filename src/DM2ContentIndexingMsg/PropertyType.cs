/*
 * Declares two values: DATE_PROPERTY_TYPE is 0 and NUMERIC_PROPERTY_TYPE is 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum PropertyType
    {
        DATE_PROPERTY_TYPE,
        NUMERIC_PROPERTY_TYPE
    }
}
