/*
 * Adds to Constants the names used in filter criteria and query parameters: a separator, core
 * field names, collapse and response-list parameter names, index retention properties, and
 * DYNAMIC365 field names.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Values of the RETENTION_TYPE field.
        /// </summary>
        public enum RetentionCriteria
        {
            /// <summary>
            /// The only retention type defined; its value 0 is also the enum's default, so an unset
            /// RetentionCriteria reads as this member.
            /// </summary>
            SUBCLIENT_RETENTION_DEFAULT = 0
        }

        /// <summary>
        /// The separator as text: joining CV_OBJECT_GUID and DATA_TYPE with it gives
        /// "CV_OBJECT_GUID,DATA_TYPE".
        /// </summary>
        public const string COMMA = ",";
        public const string CV_OBJECT_GUID = "CV_OBJECT_GUID";
        public const string DATA_TYPE = "DATA_TYPE";
        public const string QUERY_PARAM_COLLAPSE_FIELD = "COLLAPSE_FIELD";
        public const string QUERY_PARAM_COLLAPSE_SORT = "COLLAPSE_SORT";
        public const string QUERY_PARAM_RESPONSE_FIELD_LIST = "RESPONSE_FIELD_LIST";
        public const string INDEX_CUSTOM_PROP_DATE_RETENTION_DAYS = "IDX_RETENTION_DAYS";
        /// <summary>
        /// RETENTION_IDX_GUID_NV and the outer SEARCH_IDX_RETENTION_GUID_ARG hold this same text;
        /// the SKIP_QUERY name only extends it.
        /// </summary>
        public const string INDEX_CUSTOM_PROP_GUID_RETENTION = "IDX_RETENTION_GUID";
        public const string INDEX_CUSTOM_PROP_GUID_RETENTION_SKIP_QUERY = "IDX_RETENTION_GUID_SKIP_QUERY";
        public const string RETENTION_IDX_GUID_NV = "IDX_RETENTION_GUID";
        public const string DYNAMIC365_OBJECT_TYPE = "D365_OBJECT_TYPE";
        /// <summary>
        /// It has the same value as the outer SEARCH_PARENT_GUID, so DYNAMIC365 parent lookups use
        /// the common PARENT_GUID field.
        /// </summary>
        public const string DYNAMIC365_OBJECT_TYPE_PARENT_GUID = "PARENT_GUID";
        public const string DYNAMIC365_NAME = "D365_NAME";
        public const string DYNAMIC365_DISPLAY_NAME = "D365_DISPLAYNAME";
        public const string DYNAMIC365_CONTENTHASH = "D365_CONTENTHASH";
        public const string DYNAMIC365_ENTITY_ID = "D365_ENTITY_ID";
        public const string DYNAMIC365_ENTITY_NAME = "D365_ENTITY_NAME";
        public const string DYNAMIC365_INSTANCE_ID = "D365_INSTANCE_ID";
        public const string DYNAMIC365_INSTANCE_NAME = "D365_INSTANCE_NAME";
        /// <summary>Lookup fields: filtered by display name, answered through the entity or instance GUID.</summary>
        public const string DYNAMIC365_ENTITY_DISPLAY_NAME = "D365_ENTITY_DISPLAYNAME";
        public const string DYNAMIC365_INSTANCE_DISPLAY_NAME = "D365_INSTANCE_DISPLAYNAME";
    }
}
