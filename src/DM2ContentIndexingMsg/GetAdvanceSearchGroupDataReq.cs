/*
 * Selects search group data by integer group id and view name.
 */
namespace DM2ContentIndexingMsg
{
    public class GetAdvanceSearchGroupDataReq
    {
        public int groupId;
        public string ViewName;
    }
}
