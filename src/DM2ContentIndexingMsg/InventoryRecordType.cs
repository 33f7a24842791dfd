/*
 * Declares three values: COMPUTER 0, Database 1 and FileSystem 2.
 */
namespace DM2ContentIndexingMsg
{
    public enum InventoryRecordType
    {
        COMPUTER,
        Database,
        FileSystem
    }
}
