/*
 * Holds the browse URL sent in share email info.
 */
namespace AppMsg
{
    public class ShareEmailInfo
    {
        public string browseUrl;
    }
}
