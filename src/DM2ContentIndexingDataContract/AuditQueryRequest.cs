/*
 * Asks for audit data about one item by its long key.
 */
namespace DM2ContentIndexingDataContract
{
    public class AuditQueryRequest
    {
        public long itemKey;
    }
}
