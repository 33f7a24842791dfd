/*
 * Wraps a single integer case id, which is 0 when unset.
 */
namespace DM2ContentIndexingMsg
{
    public class CaseInfo
    {
        public int caseId;
    }
}
