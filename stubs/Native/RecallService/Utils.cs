// Stand-in for the native recall interface's helpers (Pelvevel.Messaging.RecallService.Utils): this machine's event-manager client, from the settings.
namespace Pelvevel.Messaging.RecallService
{
    public static class Utils
    {
        public static int GetEvmgrCPortNumber()
        {
            return DM2WebLib.dmConf.GetGenericIntVal("EvmgrCPort", 8400);
        }

        public static string GetEvmgrCClientName()
        {
            return DM2WebLib.dmConf.GetSetting("ClientName", System.Environment.MachineName);
        }
    }
}
