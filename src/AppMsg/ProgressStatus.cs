/*
 * Reports progress as a status, message, parameter, collect type and processed-of-total counts.
 */
namespace AppMsg
{
    public class ProgressStatus
    {
        public ProcessingStatus status;
        public string statusMsg;
        public string parameter;
        public CollectType collectType;
        public long total;
        public long processed;
    }
}
