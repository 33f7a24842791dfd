namespace NASMsg
{
    /// <summary>
    /// Share protocols of a browse request; the request carries them as text.
    /// </summary>
    public static class SharedProtocol
    {
        public const string SHARED_PROTOCOL_NONE = "SHARED_PROTOCOL_NONE";
        public const string SHARED_PROTOCOL_CIFS = "SHARED_PROTOCOL_CIFS";
        public const string SHARED_PROTOCOL_NFS = "SHARED_PROTOCOL_NFS";
    }
}
