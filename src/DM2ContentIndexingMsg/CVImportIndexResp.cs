/*
 * Returns one Error for an index import.
 */
namespace DM2ContentIndexingMsg
{
    public class CVImportIndexResp
    {
        public Error error;
    }
}
