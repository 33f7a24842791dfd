namespace DM2ContentIndexingDataContract
{
    public enum SortDir
    {
        ASCENDING,
        DESC,
        ORDER_BY_DESCENDING
    }
}
