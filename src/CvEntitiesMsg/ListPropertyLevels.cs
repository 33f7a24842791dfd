namespace CvEntitiesMsg
{
    public enum ListPropertyLevels
    {
        DETAIL = 0,
        LIST_MEDIUM = 1,
        CONFIG_LEVEL_USER_MAILBOX = 2,
        MAX = 3
    }
}
