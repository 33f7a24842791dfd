/*
 * Key names for the query layer's ExtendedSearchParameters, a dictionary from a string key to a
 * list of strings. A key's text is the member name, so its spelling and case matter. For example,
 * ExtendedParams.DOC_LIMIT.ToString() gives "DOC_LIMIT". Numeric values play no part, so new
 * members can go anywhere in the list.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Keys of a query layer's ExtendedSearchParameters (used by their names).
        /// </summary>
        public enum ExtendedParams
        {
            ARE_GROUPS_FIRST,
            BACKUPSET_KEY,
            CACHING_KEY,
            /// <summary>
            /// CLOUDROUTING_KEY and CLOUD_ROUTING_KEY differ only by an underscore, so they yield
            /// different keys and a value stored under one is not found under the other.
            /// </summary>
            CLOUDROUTING_KEY,
            CLOUD_ROUTING_KEY,
            CUSTOM_ORDERED_CATEGORIES,
            CUSTOM_ORDERED_PLATFORMS,
            DC_SHOW_DELETED_PKGS_ONLY,
            DISABLE_RESPONSEHEADER,
            DISABLE_SORT,
            DISABLE_SORT_BY_SCORE,
            DOC_LIMIT,
            EMAIL_CISTATE,
            EMAIL_STUB_CISTATE,
            ENABLE_DUPLICATE_FILE_STATS,
            EP_EXACT_WORDS,
            EP_TAG_AUTHORIZED_TAGIDS,
            EP_UPLOADED_GUIDS,
            EXCH_RETENTION_RESPONSE,
            EXCLUDE_DEFAULT_QUERY_FACETFIELDS,
            EXFIELD_ARCHIVE_FILTER,
            FACET_QUERY_ENABLED,
            FILE_CISTATE,
            FORCE_SOLR_QUERY,
            GET_ALL_VERSIONS,
            GET_FULL_FOLDER_PATH,
            GROUP_COUNT,
            HIGHLIGHT_FIELDS,
            HIGH_CARDINALITY_FIELDS,
            INTEGER_TO_YES_NO_FIELDS,
            IS_ALT_KEY,
            IS_COMPRESS_REQUESTED_LIST_CVBODY,
            IS_RAWQUERY,
            IS_STREAMING_REQUESTED,
            IS_SYNC_V2,
            KEYWORDS,
            KEYWORD_TO_SEARCH,
            NO_DUPLICATES,
            RESPONSE_INCLUDE_CVBODY,
            RESPONSE_OVERALLSTATS,
            RETURN_CLIENT_FIELDS_IN_RAW_STREAM,
            RSS_PREVIEW_URL_PREFIX,
            SEARCH_VERSIONS_ENABLED,
            SET_TOTAL_SIZE,
            STREAM_ELEMENT_CACHE,
            STREAM_ITEMS_PER_BATCH,
            STUB_ITEM_TYPE_EXCLUDES,
            SYSTEM_SEARCH_PARAMETER,
            /// <summary>
            /// TotalSizeByAppId and the lower-case members below keep their own case in the key
            /// text.
            /// </summary>
            TotalSizeByAppId,
            fetchSolrIndexedPath,
            outputFields,
            showOnlyEmails,
            showOnlyFiles,
            streamResults
        }
    }
}
