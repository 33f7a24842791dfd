namespace DM2WebLib
{
    public static class ConstantStrings
    {
        /// <summary>The index store kinds a search engine names; each is served under its own path.</summary>
        public const string NODE_TYPE_SOLR_1 = "SOLR";
        public const string NODE_TYPE_SOLR_43 = "SOLR43";
    }
}
