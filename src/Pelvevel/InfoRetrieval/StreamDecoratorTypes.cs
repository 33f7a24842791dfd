namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The streaming expressions a stream layer can wrap around its inner streams.
    /// </summary>
    public enum StreamDecoratorTypes
    {
        SEARCH = 0,
        FIELD_LIST = 1,
        SORT = 2,
        MERGE_STREAM = 3,
        DIFF = 4
    }
}
