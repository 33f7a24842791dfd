/*
 * Metadata container for one indexed item, with one block per source kind; nothing here limits how
 * many blocks are filled. Only three blocks, cloudMetadata, sharePointIdxMetaData and
 * cloudAppsV2Data, have is...Set bools.
 */
namespace IdxMetadataMsg
{
    public class IdxMetaData
    {
        public IndexingData indexing;
        public TeamsData teamsData;
        public CloudAppsV2 cloudAppsV2Data;
        public D365Data d365Data;
        public SharePointIdxMetaData sharePointIdxMetaData;
        public SecurityData securityData;
        public SRMData srmData;
        public CloudIdxMetadata cloudMetadata;
        public DMStubData dmStubData;
        public AzureADDataV2 azureADDataV2;
        public databrowseMsg.ExchangeData exchData;
        public bool iscloudMetadataSet, issharePointIdxMetaDataSet, iscloudAppsV2DataSet;
    }
}
