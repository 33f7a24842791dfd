namespace com.pelvevel.biz
{
    /// <summary>Records-management status of an item: retained or deleted.</summary>
    public enum ERMStatus
    {
        Retained = 1,
        Deleted = 2
    }
}
