/*
 * Three distinct bits 1, 2 and 4; without [Flags], combined values print as numbers.
 */
namespace IndexingMsg
{
    public enum EAFileFlags
    {
        EIdxAfiFlagsSystemStateIsValid = 1,
        EIdxAfiFlagsSystemStateIsFull = 2,
        EIdxAfiFlagsSystemStateIsIncremental = 4
    }
}
