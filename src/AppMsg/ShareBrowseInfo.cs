/*
 * Wraps the email info for a share's browse details.
 */
namespace AppMsg
{
    public class ShareBrowseInfo
    {
        public ShareEmailInfo emailInfo;
    }
}
