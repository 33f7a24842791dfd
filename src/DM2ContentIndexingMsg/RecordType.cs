/*
 * Declares two values: CommandAction 0 and CommandParam 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum RecordType
    {
        CommandAction,
        CommandParam
    }
}
