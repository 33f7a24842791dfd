/*
 * Lists site modes numbered 0 to 3, from HOME to EDISCOVERY.
 */
namespace CVGuiDataContract
{
    public enum Mode
    {
        HOME,
        SEARCH,
        ADVANCED_SEARCH,
        EDISCOVERY
    }
}
