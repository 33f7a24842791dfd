/*
 * Wraps a single long time value, which is zero when unset.
 */
namespace IdaMsg
{
    public class MailboxJobTime
    {
        public long time;
    }
}
