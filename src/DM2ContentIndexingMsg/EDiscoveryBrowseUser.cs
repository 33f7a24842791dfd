namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseUser
    {
        public string userName;
        public byte[] password;
    }
}
