namespace AppMsg
{
    /// <summary>
    /// Single member VIRTUAL_SERVER, which has the value 0.
    /// </summary>
    public enum ClientType
    {
        VIRTUAL_SERVER
    }
}
