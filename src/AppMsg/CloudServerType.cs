/*
 * Server kinds numbered by position from 0, ACTIVE_DIRECTORY through eSolrCloud at 26, so
 * inserting a member renumbers every member after it.
 */
namespace AppMsg
{
    public enum CloudServerType
    {
        ACTIVE_DIRECTORY,
        APPAWARE_EXCHANGE,
        Azure,
        CAS,
        CLOUD_SERVER_TYPE_BOX,
        CLOUD_SERVER_TYPE_DRIVE,
        CVCloud_CEArchiver_e,
        CVCloud_SPArchiver_e,
        CV_SERVERTYPE_ANALYTICS_INDEX_POOL,
        CV_SERVERTYPE_ANALYTICS_INDEX_SERVER,
        CV_SERVERTYPE_HAC_CLUSTER,
        EXCHANGE_AZURE_USERMAILBOX,
        EXCHANGE_CLOUD_GCC,
        EXTERNAL,
        LOCAL,
        LogicalIndex,
        MicrosoftSharePointOnline,
        MicrosoftSharePointOnlineVersion2,
        Office365,
        SEARCH_ENGINE,
        Typer_Azure,
        Typerr_Aws,
        analyticsengine,
        e_SolrServerTypeRemoteIndexHosting,
        clientcomputer,
        Search,
        eSolrCloud,
        /// <summary>
        /// These three are aliases, not new values: e_SolrServerRemote equals EXTERNAL (13), the
        /// managed hosting type equals the index server (9), the managed pool equals the index pool
        /// (8).
        /// </summary>
        e_SolrServerRemote = EXTERNAL,
        e_SolrServerTypeManagedByFrameworkIndexHosting = CV_SERVERTYPE_ANALYTICS_INDEX_SERVER,
        e_SolrServerTypePoolManagedByFramework = CV_SERVERTYPE_ANALYTICS_INDEX_POOL
    }
}
