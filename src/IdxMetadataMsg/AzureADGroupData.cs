/*
 * Group fields; sourceType is a nullable int, so null and 0 are distinct values.
 */
namespace IdxMetadataMsg
{
    public class AzureADGroupData
    {
        public int? sourceType;
        public bool mailEnabled;
        public long createdDateTime;
        public string description, groupTypes, proxyAddresses, users, visibility;
    }
}
