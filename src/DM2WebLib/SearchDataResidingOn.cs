namespace DM2WebLib
{
    /// <summary>Where searched data resides; the code names no value.</summary>
    public enum SearchDataResidingOn
    {
    }
}
