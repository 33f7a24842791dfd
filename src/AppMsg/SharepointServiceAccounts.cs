/*
 * Lists SharePoint service accounts, each with type and credentials.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SharepointServiceAccounts
    {
        public List<SharepointServiceAccount> accounts;
    }
}
