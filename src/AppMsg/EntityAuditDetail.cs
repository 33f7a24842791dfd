/*
 * One audit entry: operation, playback level, int time, user name and message lines.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class EntityAuditDetail
    {
        public string operation;
        public string playbackLevel;
        public int time;
        public string userName;
        public List<string> messageDetail;
    }
}
