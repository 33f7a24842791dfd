/*
 * Names two cloud property keys as enum values 0 and 1.
 */
namespace AppMsg
{
    public enum cloudProperties
    {
        sIDXDIR,
        sIDXREPCOUNT
    }
}
