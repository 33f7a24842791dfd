namespace DM2ContentIndexingMsg
{
    public enum SearchProvider
    {
        SOLR,
        Analytics,
        CVEngine,
        CVIndex,
        e_CV_IDXSearchProvider_Solr,
        EDGE,
        eSolr,
        eSOLR,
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
        V3
    }
}
