/*
 * Links a user GUID and a parameter name to preferred SearchParamValues.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchParamPreference
    {
        public string paramName;
        public SearchParamValues preferredValue;
        public string userGuid;
    }
}
