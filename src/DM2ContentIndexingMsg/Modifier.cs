/*
 * Holds a field name, a ValueDataType and a string value.
 */
namespace DM2ContentIndexingMsg
{
    public class Modifier
    {
        public string field;
        public ValueDataType valDataType;
        public string value;
    }
}
