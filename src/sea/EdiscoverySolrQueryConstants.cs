namespace com.pelvevel.biz.sea
{
    public class EdiscoverySolrQueryConstants
    {
        /// <summary>
        /// Standard Solr request parameter names and the symbols used to join them into a query
        /// string.
        /// </summary>
        public struct QueryParams
        {
            public const string QUERY = "q";
            public const string ROWS = "rows";
            public const string START = "start";
            public const string STOP = "stop";
            public const string SORT = "sort";
            public const string FILTER_QUERY = "fq";
            public const string FIELDS = "fl";
            public const string FACET = "facet";
            public const string FACET_FIELD = "facet.field";
            public const string RETURN_TYPE = "wt";
            public const string AMPERSAND = "&";
            public const string EQUAL = "=";
            public const string ASTERISK = "*";
            /// <summary>
            /// Local-params tag opening; TAG_END closes it, so the two are joined around the tag
            /// name.
            /// </summary>
            public const string TAG_PREFIX = "{!tag";
            public const string TAG_END = "}";
        }

        /// <summary>
        /// Name of the query parameter used to refer to the child query, paired with
        /// ParentQueryName.
        /// </summary>
        public const string ChildQueryName = "childQuery";

        /// <summary>
        /// Name of the query parameter used to refer 
        /// to the main query.
        /// </summary>
        public const string ParentQueryName = "parentQuery";

        /// <summary>
        /// This character marks the beginning of a
        /// macro, or the character used to refer to
        /// existing parameters.
        /// </summary>
        public const char MacroMark = '$';

        /// <summary>
        /// ancestor query depth parameter
        /// </summary>
        public const string MAX_DEPTH = "maxDepth";

        public const string FILTER_DEFAULT_SEARCH_FIELD = "defaultSearchField";

        public const string INDEX_IDX = "_idx";

        public const string INDEX_ENTITY = "entity_";

        public const string SOLR = "solr";
        public const string IS_PROTECTED = "IsProtected";
        public const string CVLITERAL = "cvliteral";
        public const string REST = "rest";

        /// <summary>
        /// The {0} slot is filled by string.Format; for example, with an argument of 3 this yields
        /// "RedactMode_3_b".
        /// </summary>
        public const string REDACT_ENABLED = "RedactMode_{0}_b";
        /// <summary>
        /// Same format slot as REDACT_ENABLED, so one argument of 3 gives "RedactFor_3".
        /// </summary>
        public const string REDACT_PROP = "RedactFor_{0}";
    }
}
