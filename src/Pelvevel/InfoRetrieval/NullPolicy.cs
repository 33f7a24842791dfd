namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// What the collapse filter does with documents that have no value in the collapse field.
    /// </summary>
    public enum NullPolicy
    {
        Default = 0,
        NONE = 1,
        Collapse = 2
    }
}
