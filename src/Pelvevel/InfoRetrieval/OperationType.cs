namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// What a field update does to a multi-valued field: set it, or add or remove values.
    /// </summary>
    public enum OperationType
    {
        Set = 0,
        Add = 1,
        Remove = 2,
        TagDocument = Add,
        UnTagDocument = Remove
    }
}
