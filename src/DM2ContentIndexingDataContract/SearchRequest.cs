/*
 * Wraps one CVSearchReq in the field searchReq90.
 */
namespace DM2ContentIndexingDataContract
{
    public class SearchRequest
    {
        public CVSearchReq searchReq90;
    }
}
