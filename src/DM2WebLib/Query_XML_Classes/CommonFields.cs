namespace DM2WebLib.Query_XML_Classes
{
    /// <summary>Fields every search query carries: option flags and the query language.</summary>
    public class CommonFields
    {
        public int Options;
        public string QueryLanguage;
    }
}
