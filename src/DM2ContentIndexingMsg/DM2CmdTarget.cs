/*
 * Identifies a target entity by id and info strings.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdTarget
    {
        public string entityId;
        public string entityInfo;
    }
}
