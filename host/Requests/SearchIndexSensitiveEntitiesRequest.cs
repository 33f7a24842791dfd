namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of OnlinePreviewRequestProcessor.ObtainSensitiveEntities: the data source, the document and the entity fields to read.</summary>
    public class SearchIndexSensitiveEntitiesRequest
    {
        public int datasourceId;
        public string documentId;
        public string redactionEntities = "entity_*";
    }
}
