namespace DM2ContentIndexingMsg
{
    public class SearchParamPreference
    {
        public SearchParamValues preferredValue;
        public string paramName;
        public string userGuid;
    }
}
