/*
 * Asks for events of one search type that match a filter group.
 */
namespace DM2ContentIndexingDataContract
{
    public class CvEventReq
    {
        public CvEventSearchType eventSearchType;
        public CVSearchGroup searchFilter;
    }
}
