/*
 * Groups common and user-defined cloud metadata, each with an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class CloudIdxMetadata
    {
        public bool iscommonMetadataSet, isuserdefinedDataSet;
        public CloudCommonMetadata commonMetadata;
        public CloudUserDefinedData userdefinedData;
    }
}
