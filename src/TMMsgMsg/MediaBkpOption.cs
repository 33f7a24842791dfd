/*
 * Media backup options: pick failed items, or only those, plus auxcopy settings.
 */
namespace TMMsgMsg
{
    public class MediaBkpOption
    {
        public bool pickFailedItems, pickFailedItemsOnly;
        public AuxcopyOption auxcopyJobOption;
    }
}
