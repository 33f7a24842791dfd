/*
 * Two long times plus the owning group and user names.
 */
namespace IdxMetadataMsg
{
    public class SRMFSData
    {
        public long aTime, cTime;
        public string groupName, userName;
    }
}
