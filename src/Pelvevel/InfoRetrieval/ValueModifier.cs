/*
 * A modifier's name, its value as text, and that value's type.
 */
namespace Pelvevel.InfoRetrieval
{
    public class ValueModifier
    {
        public string Key;
        public string Val;
        public ValueDataType Type;
    }
}
