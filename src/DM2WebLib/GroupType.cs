namespace DM2WebLib
{
    /// <summary>How a filter group of a search is built; 0 is a plain group.</summary>
    public enum GroupType
    {
        NONE = 0
    }
}
