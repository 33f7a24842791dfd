namespace DM2WebLib
{
    /// <summary>How the preferred clients of an index server cloud are ordered.</summary>
    public enum DM2PreferredClientSortClause
    {
        USEPREFERREDENGINE = 0,
        PREFER_GETBULKCI_CLIENTS
    }
}
