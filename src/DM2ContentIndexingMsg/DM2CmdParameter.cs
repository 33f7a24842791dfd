/*
 * Identifies a parameter by GUID and id strings, with a name-value map.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdParameter
    {
        public string paramGuid;
        public string paramid;
        public NameValueMap valueMap;
    }
}
