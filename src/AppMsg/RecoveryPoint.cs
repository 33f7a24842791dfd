/*
 * Identifies a recovery point by id and time; an id of 0 reads as not set.
 */
namespace AppMsg
{
    public class RecoveryPoint
    {
        public int recoveryPointId;
        public bool isrecoveryPointIdSet
        {
            get { return recoveryPointId != 0; }
        }
        public long recoveryPointTime;
    }
}
