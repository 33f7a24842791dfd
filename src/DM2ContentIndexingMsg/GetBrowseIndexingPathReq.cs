/*
 * Holds a browse request type, a client name and an NSF-file-or-GUID string.
 */
namespace DM2ContentIndexingMsg
{
    public class GetBrowseIndexingPathReq
    {
        public CIBrowseReqType BrowseReqType;
        public string clientName;
        public string nsfFileOrGUID;
    }
}
