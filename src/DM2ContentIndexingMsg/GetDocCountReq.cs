/*
 * Carries a single int cloudid field and nothing else.
 */
namespace DM2ContentIndexingMsg
{
    public class GetDocCountReq
    {
        public int cloudid;
    }
}
