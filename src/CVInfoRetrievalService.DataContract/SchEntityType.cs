/*
 * Lists schema and configuration entity kinds numbered implicitly from NONE = 0 to Field = 11;
 * inserting a member renumbers every later one.
 */
namespace CVInfoRetrievalService.DataContract
{
    public enum SchEntityType
    {
        NONE,
        ApClAutoBackup,
        ApClConfigAndIndexing,
        ApClUserProperty,
        CcSolrDirectoryFactory,
        CcSolrIndexConfig,
        CcSolrMergeModule,
        CcSolrMergeScheduler,
        CcSolrUpdateHandler,
        CopyField,
        DynamicField,
        Field
    }
}
