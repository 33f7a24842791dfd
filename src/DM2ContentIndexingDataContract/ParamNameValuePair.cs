/*
 * Pairs a ParamName with its string value.
 */
namespace DM2ContentIndexingDataContract
{
    public class ParamNameValuePair
    {
        public ParamName paramName;
        public string paramValue;
    }
}
