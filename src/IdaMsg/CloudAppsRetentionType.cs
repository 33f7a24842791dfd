namespace IdaMsg
{
    public enum CloudAppsRetentionType
    {
    }
}
