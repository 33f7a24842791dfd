namespace AppMsg
{
    /// <summary>
    /// Wrapper whose only field is the pseudo-client info.
    /// </summary>
    public class ClientProperties
    {
        public PseudoClientsInfo pseudoClientInfo;
    }
}
