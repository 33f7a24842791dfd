/*
 * Returns a GenericResp with share info leading to a browse URL.
 */
namespace AppMsg
{
    public class SharedFoldersResp
    {
        public GenericResp resp;
        public ShareInfo shareInfo;
    }
}
