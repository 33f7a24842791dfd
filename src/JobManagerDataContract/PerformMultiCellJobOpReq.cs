/*
 * Wraps a job operation request with a job type, a message kind and a description text.
 */
namespace JobManagerDataContract
{
    public class PerformMultiCellJobOpReq
    {
        public PerformJobOperationReq jobOpReq;
        public EJobType jobType;
        public MessageType message;
        public string operationDescription;
    }
}
