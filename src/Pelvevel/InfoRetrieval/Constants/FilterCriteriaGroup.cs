namespace Pelvevel.InfoRetrieval.Constants
{
    /// <summary>
    /// The filter group a search criterion belongs to.
    /// </summary>
    public enum FilterCriteriaGroup
    {
        COMMON,
        EMAIL,
        FILESYSTEM,
        SECURITY
    }
}
