/*
 * Holds the pseudo-client association security kinds: browse, archiver browse and archiver search.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class CvSecurity
    {
        public enum PseudoClientAssociationSecurity
        {
            Browse,
            ArchiverBrowse,
            ArchiverSearch
        }
    }
}
