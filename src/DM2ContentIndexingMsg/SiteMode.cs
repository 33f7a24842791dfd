namespace DM2ContentIndexingMsg
{
    public enum SiteMode
    {
        Browse,
        COMPLIANCE,
        ENDUSER,
        EndUser,
        NotSpecified,
        SearchAdmin,
        WebConsole
    }
}
