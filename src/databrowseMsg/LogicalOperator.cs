/*
 * Operator joining where-clause conditions; AND is its single member.
 */
namespace databrowseMsg
{
    public enum LogicalOperator
    {
        AND
    }
}
