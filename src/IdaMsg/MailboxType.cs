/*
 * Two names share value 0, so calling ToString on 0 may return either name.
 */
namespace IdaMsg
{
    public enum MailboxType
    {
        USER = 0,
        Tm_Cv_User = 0
    }
}
