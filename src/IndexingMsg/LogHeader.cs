/*
 * Header wrapping one stream info block, which stays null until set.
 */
namespace IndexingMsg
{
    public class LogHeader
    {
        public LogStreamInfo streamInfo;
    }
}
