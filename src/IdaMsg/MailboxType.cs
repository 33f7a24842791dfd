namespace IdaMsg
{
    public enum MailboxType
    {
    }
}
