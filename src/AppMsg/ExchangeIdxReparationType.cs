/*
 * Reparation kinds numbered 0 to 3; ModifiedTime is 0 and the default.
 */
namespace AppMsg
{
    public enum ExchangeIdxReparationType
    {
        ModifiedTime,
        Path,
        RemoveDuplicateMailbox,
        StubCopy
    }
}
