/*
 * Holds an integer client type and a modified time as a string.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdRequest
    {
        public int clientType;
        public string modifiedTime;
    }
}
