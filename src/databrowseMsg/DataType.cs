/*
 * Browse data types; EXCHANGE_EDGE_DRIVE, value 7, is the single member.
 */
namespace databrowseMsg
{
    public enum DataType
    {
        EXCHANGE_EDGE_DRIVE = 7
    }
}
