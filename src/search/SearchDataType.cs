namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Implicit values 0 to 5 in declared order; FILE is the default.
    /// </summary>
    public enum SearchDataType
    {
        FILE,
        EMAIL,
        EMAIL_STUB,
        FILE_STUB,
        CONVERSATION,
        FOLDER
    }
}
