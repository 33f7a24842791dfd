/*
 * Fields held once per object in AzureADDataV2: ids, names, hash, uint flags and a long deletion
 * time.
 */
namespace IdxMetadataMsg
{
    public class AzureADCommonData
    {
        public string id, displayName, contenthash, mail, mailNickName;
        public uint flags;
        public long deletedTime;
    }
}
