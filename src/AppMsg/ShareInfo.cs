/*
 * Wraps browse info, which leads to an email info and URL.
 */
namespace AppMsg
{
    public class ShareInfo
    {
        public ShareBrowseInfo browseInfo;
    }
}
