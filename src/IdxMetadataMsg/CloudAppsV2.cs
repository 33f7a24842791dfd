namespace IdxMetadataMsg
{
    public class CloudAppsV2
    {
        public string cloudAppsV2NodeName;
        public MbxInfo mbxInfo;
    }
}
