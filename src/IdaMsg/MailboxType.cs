namespace IdaMsg
{
    public enum MailboxType
    {
        USER = 1,
        Tm_Cv_User = 1
    }
}
