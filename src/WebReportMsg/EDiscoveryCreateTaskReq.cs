/*
 * Task creation request for a client id, wrapping a profile request.
 */
namespace WebReportMsg
{
    public class EDiscoveryCreateTaskReq
    {
        public int clientId;
        public CommcellProfileReq taskReq;
    }
}
