namespace DM2WebLib.Utils
{
    /// <summary>How the searching user signed in.</summary>
    public enum SearchLoginType
    {
        Unknown = 0,
        CommCell,
        ForestDomain,
        ADFR,
        eCVC = CommCell,
        eDOMINO = 5,
        GDPR
    }
}
