/*
 * Holds three independent booleans for journal, SMTP and user mailboxes.
 */
namespace DM2ContentIndexingMsg
{
    public class EmailViewType
    {
        public bool journalmailbox;
        public bool smtpmailbox;
        public bool usermailbox;
    }
}
