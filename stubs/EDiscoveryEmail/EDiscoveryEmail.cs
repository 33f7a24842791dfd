// Stand-in for the e-discovery mailer library's request builder (EDiscoveryEmail.EDiscoveryEmail): a notice request for a task, null when there is no one to notify.
using System.Collections.Generic;

namespace EDiscoveryEmail
{
    public class EDiscoveryEmail
    {
        public ApiMsg.GetProfileNotifierEmailReq BuildSendingEmailRequest(int taskId, string taskName, List<EDiscoveryEmailSet> emailList)
        {
            if (taskId <= 0 || !(emailList?.Count > 0))
            {
                return null;
            }
            return new ApiMsg.GetProfileNotifierEmailReq();
        }
    }
}
