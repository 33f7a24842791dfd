/*
 * Holds one parameter name, its string value and a ValueType.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchParameters
    {
        public string param;
        public ValueType valtype;
        public string value;
    }
}
