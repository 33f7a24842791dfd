/*
 * Find option holding a mailbox path.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebFindMailsOption
    {
        public string mailBoxPath;
    }
}
