namespace DM2ContentIndexingMsg
{
    public enum SearchProvider
    {
        SOLR,
        Analytics,
        CVEngine,
        CVIndex,
        EDGE,
        eSolr,
        FAST,
        INDEX_CONTENT,
        Legacy,
        LOCAL,
        PELVEVEL,
        QI,
        QIE,
        RSOLR,
        Solr,
        SolrProvider,
        SPP,
        UNKNOWN,
        UNKNOWNSEARCHPROVIDER,
        V3,
        // The index server's names of one provider: AnalyticsEngineImpl and SearchImpl.GetSearchIndexServerList set them, SearchImpl checks SOLR.
        e_CV_IDXSearchProvider_Solr = SOLR,
        eSOLR = SOLR
    }
}
