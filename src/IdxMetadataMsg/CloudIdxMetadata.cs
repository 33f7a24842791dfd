namespace IdxMetadataMsg
{
    public class CloudIdxMetadata
    {
        public bool iscommonMetadataSet;
        public CloudCommonMetadata commonMetadata;
    }
}
