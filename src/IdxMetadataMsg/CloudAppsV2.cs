/*
 * Cloud app node with a name, an id and an integer type, plus mailbox info; each of the four has
 * an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class CloudAppsV2
    {
        public string cloudAppsV2NodeName, cloudAppsV2NodeId;
        public int cloudAppsV2nodeType;
        public bool iscloudAppsV2NodeNameSet, iscloudAppsV2NodeIdSet, iscloudAppsV2nodeTypeSet, ismbxInfoSet;
        public MbxInfo mbxInfo;
    }
}
