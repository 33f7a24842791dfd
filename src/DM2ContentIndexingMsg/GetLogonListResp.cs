namespace DM2ContentIndexingMsg
{
    public class GetLogonListResp
    {
        public string domains;
    }
}
