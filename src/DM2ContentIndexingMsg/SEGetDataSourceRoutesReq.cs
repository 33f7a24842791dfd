/*
 * Carries one int federatedDataSourceId field and nothing else.
 */
namespace DM2ContentIndexingMsg
{
    public class SEGetDataSourceRoutesReq
    {
        public int federatedDataSourceId;
    }
}
