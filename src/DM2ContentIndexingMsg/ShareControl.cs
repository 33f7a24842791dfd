/*
 * Pairs an edit ShareEntity with a view ShareEntity, each of groups and users.
 */
namespace DM2ContentIndexingMsg
{
    public class ShareControl
    {
        public ShareEntity edit;
        public ShareEntity view;
    }
}
