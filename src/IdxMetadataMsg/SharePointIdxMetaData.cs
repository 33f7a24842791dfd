/*
 * Item metadata: two longs, sixteen strings and twenty bools. Nineteen bools are is...Set flags,
 * one per value, while isLatestVersion is itself a value whose flag is isisLatestVersionSet.
 */
namespace IdxMetadataMsg
{
    public class SharePointIdxMetaData
    {
        public bool isACLInfoSet, isLatestVersion, ischangeTokenSet, isdirPathSet, isdisplayNameSet, isisLatestVersionSet, isobjectTypeSet, isobjectUrlSet, isownerSet, isshardingGuidSet, issiteCollectionGuidSet, isspDescriptionSet, isspLocationSet, isspNameSet, isspServerSet, isspTypeNameSet, isspUserNameSet, isspWebApplicationIdSet, istitleSet, isversionSet;
        public long ACLInfo, objectType;
        public string changeToken, dirPath, displayName, objectUrl, owner, shardingGuid, siteCollectionGuid, spDescription, spLocation, spName, spServer, spTypeName, spUserName, spWebApplicationId, title, version;
    }
}
