/*
 * Names the settings of an index import. Members take implicit values from zero in declaration
 * order, so inserting one shifts every later value.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum ImportIndexParams
    {
        Server,
        ImportOpType,
        ImportHandleId,
        ImportJobToken,
        ImportContent,
        ImportFieldMappingFile,
        Merge,
        MergeContent,
        ContentMerge,
        MergeMultipleCiJobs,
        OverwriteProperty,
        PropertiesToAdd,
        ResumeMark,
        SkipMergeAllFields,
        SkipMergeFields,
        UpdateProcesors,
        UseSearchEngineImportSettings,
        UseSolrCloudImportSettings,
        UseSolrStandardImportSettings
    }
}
