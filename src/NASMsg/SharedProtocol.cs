namespace NASMsg
{
    public enum SharedProtocol
    {
        SHARED_PROTOCOL_NONE = 0,
        SHARED_PROTOCOL_CIFS = 1,
        SHARED_PROTOCOL_NFS = 2
    }
}
