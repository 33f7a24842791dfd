namespace DM2ContentIndexingDataContract
{
    public enum DM2EntityType
    {
        DM2_ENTITY_TYPE_SPOTLIGHT,
        DMEntityTypeTagSetContainer,
        DownLoadSet_file,
        DownloadSet,
        ENTITY,
        ENTITY_ASYNC_EXPORT,
        ENTITY_EXPORT,
        ENTITY_LEGAL_HOLD,
        ENTITY_QUERY,
        ENTITY_REVIEW,
        ENTITY_TAG,
        EVENT,
        EXCHANGE_MAILBOX,
        EXPORTSET,
        EXPORT_SET,
        EXTENDED_CLASS_EDiscoveryREVIEWSET,
        ExportSearchResult,
        GETDOWNLOAD_EXPORT_ITEM,
        LEGAL_HOLD,
        // A download's output set is its download set; the members after it keep their values.
        OUTPUT_SET = DownloadSet,
        QUERYSET = LEGAL_HOLD + 2,
        Tag,
        VIEW,
        // The compliance page's container type is the review set.
        Webconsole_SP_FC_ContainerCompliance = ENTITY_REVIEW,
        // The review set is one type under these names too (the container jobs test REVIEWSET, the factory ENTITY_REVIEW).
        REVIEWSET = ENTITY_REVIEW,
        REVIEW_SET = ENTITY_REVIEW,
        // Restore-all of an export set looks its review set up under ReviewSet; the e-discovery task makes and deletes its review set as REVIEW_SET_ENTITY.
        ReviewSet = ENTITY_REVIEW,
        REVIEW_SET_ENTITY = ENTITY_REVIEW
    }
}
