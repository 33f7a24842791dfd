namespace DM2ContentIndexingMsg
{
    public class DM2CmdParameter
    {
        public string paramid;
        public string paramGuid;
        public NameValueMap valueMap;
    }
}
