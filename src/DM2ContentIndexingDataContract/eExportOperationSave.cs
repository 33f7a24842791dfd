/*
 * An enum with type as its single member.
 */
namespace DM2ContentIndexingDataContract
{
    public enum eExportOperationSave
    {
        type
    }
}
