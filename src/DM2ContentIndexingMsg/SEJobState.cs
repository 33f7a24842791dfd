/*
 * Declares states numbered in written order, DS_IDLE 0 through WAITING 25; the two aliases at the
 * end reuse existing numbers instead of adding new ones.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEJobState
    {
        DS_IDLE,
        AwaitingCrawl,
        BackupJobDone,
        COMPLETED,
        DS_PAUSED,
        DS_RUNNING,
        DS_STOPPED,
        ERROR,
        FAILED,
        HOLD,
        INVALID,
        KILL_PENDING,
        Pending,
        READY,
        RUNNING,
        SCHEDULED,
        SE_JOB_STATE_ACTIVE,
        SE_JOB_STATE_INFERRING,
        SE_JOB_STATE_NEW,
        SE_JOB_STATE_PREPP,
        SE_JOB_STATE_STARTED,
        SE_JOB_STATE_STOPPING,
        SE_JOB_STATE_VERIFY_INDEX,
        SE_JOB_STATE_WAITING,
        SUSPENDED_PENDING,
        WAITING,
        /// <summary>
        /// KILLED equals DS_STOPPED (6) and SUSPENDED equals DS_PAUSED (4), so those pairs compare
        /// equal and one switch cannot list both as cases.
        /// </summary>
        KILLED = DS_STOPPED,
        SUSPENDED = DS_PAUSED
    }
}
