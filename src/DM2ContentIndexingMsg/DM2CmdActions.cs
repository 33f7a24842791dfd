/*
 * Six command actions, valued 0 to 5 in declaration order.
 */
namespace DM2ContentIndexingMsg
{
    public enum DM2CmdActions
    {
        COPY,
        DISPLAY,
        Install_Updates,
        Reset_Content_Indexing,
        Set_Configuration,
        Stop_CI_Service
    }
}
