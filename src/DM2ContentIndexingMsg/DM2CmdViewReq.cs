/*
 * Asks for one page by start offset, page size and order-by string.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdViewReq
    {
        public string orderBy;
        public int pagesize;
        public int start;
    }
}
