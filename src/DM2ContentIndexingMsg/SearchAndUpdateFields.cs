/*
 * Holds one UpdateTagIds object, itself a list of int tag ids.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchAndUpdateFields
    {
        public UpdateTagIds updateTagIds;
    }
}
