/*
 * View and component ids held as two strings.
 */
namespace IndexingMsg
{
    public class LogDbInfo
    {
        public string ViewId, ComponentId;
    }
}
