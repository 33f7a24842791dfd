// Stand-in for the native client library that asks an index server to play back a subclient's
// backups into its index (a request to another machine): the request is logged, nothing is sent.
using com.pelvevel.biz.legacy;

namespace CVManaged
{
    public static class CVClientIdManaged
    {
        public static void SendReqToTriggerPlayback(int subclientId, int appType, string backupSetGuid, string subclientGuid, string indexServerClientName)
        {
            GlobalInitializer.getLogger().DebugLvl("CVClientIdManaged:SendReqToTriggerPlayback", 2,
                "Playback of subclient [{0}] apptype [{1}] backupset [{2}] subclient guid [{3}] requested from index server [{4}]",
                subclientId, appType, backupSetGuid, subclientGuid, indexServerClientName);
        }
    }
}
