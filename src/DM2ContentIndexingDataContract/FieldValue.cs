/*
 * Pairs a field name with its Value.
 */
namespace DM2ContentIndexingDataContract
{
    public class FieldValue
    {
        public string field;
        public Value fieldValues;
    }
}
