namespace DM2WebLib
{
    /// <summary>Where a search request comes from; the code names no value.</summary>
    public enum FastRequestSource
    {
    }
}
