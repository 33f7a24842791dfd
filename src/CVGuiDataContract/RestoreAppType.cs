/*
 * Lists two restore app kinds: NON_WBA as 0 and WBA as 1.
 */
namespace CVGuiDataContract
{
    public enum RestoreAppType
    {
        NON_WBA,
        WBA
    }
}
