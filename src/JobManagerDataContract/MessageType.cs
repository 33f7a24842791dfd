/*
 * Message kinds a multi-cell job operation request can carry; one is defined.
 */
namespace JobManagerDataContract
{
    public enum MessageType
    {
        DM_CREATE_TABLE_SERVICE
    }
}
