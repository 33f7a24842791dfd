/*
 * Enum members whose names, not their numbers, serve as update-request parameter keys. Several
 * pairs differ only in case or spelling, such as COMMIT and Commit or ROUTING_KEY and RoutingKey.
 * Each member of a pair is a separate key.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Parameters of update requests (used by their names).
        /// </summary>
        public enum EdgeExtendedParams
        {
            /// <summary>
            /// ADD_VERSION and AddVersion are distinct members, and ToString gives each exactly as
            /// spelled here, so renaming either one changes the key it yields.
            /// </summary>
            ADD_VERSION,
            AddVersion,
            AtomicUpdateOpType,
            CACHE_UPDATE,
            COMMIT,
            COMMIT_WITHIN,
            CURSOR_MARK,
            ClientPreference,
            Commit,
            CommitOperation,
            DataSourceName,
            DataSourceType,
            FETCH_SIZE,
            FileTransactionId,
            Future,
            IDS_TO_FETCH,
            INDEX_ROUTING_KEY,
            IncreaseTransactionId,
            NoLogging,
            NoOfHits,
            ProviderRoutingKey,
            ROUTING_KEY,
            ROWS,
            RefOnly,
            RequestForDsid,
            ReturnHeaders,
            RoutingKey,
            SEARCH_PARAMS,
            SkipPreConditions,
            SubmitFuture,
            eEdgeParamBooleanUpdateForRetention,
            eEdgeParamStringHandlerName,
            exactSearchEnabled,
            ignoreRoot
        }
    }
}
