namespace DM2ContentIndexingMsg
{
    /// <summary>
    /// Pairs allow and deny ShareControl sets with an inheritFromParent bool.
    /// </summary>
    public class SharePermissions
    {
        public ShareControl allow;
        public ShareControl deny;
        public bool inheritFromParent;
    }
}
