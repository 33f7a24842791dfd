/*
 * Message tags; the only member, TM_CMD_CREATEPSEUDOCLIENT_RSP, is 0.
 */
namespace TMMsgMsg
{
    public enum CVTMMsgTags
    {
        TM_CMD_CREATEPSEUDOCLIENT_RSP = 0
    }
}
