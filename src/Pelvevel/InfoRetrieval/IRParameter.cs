/*
 * One extra query parameter: its name, value and value type.
 */
namespace Pelvevel.InfoRetrieval
{
    public class IRParameter
    {
        public string Param;
        public string Value;
        public ValueType TypeVal;
    }
}
