/*
 * Holds SharePoint Online backup set settings: modern-auth switch, tenant URL, Azure account with
 * key bytes, credentials, service accounts and Azure app pairs.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SPOffice365BackupSetProp
    {
        public bool isModernAuthEnabled;
        public string tenantUrlItem;
        public string azureUserAccount;
        public byte[] azureAccountKey;
        public UserAccountCredentials office365Credentials;
        public SharepointServiceAccounts serviceAccounts;
        public List<NameValueMap> azureAppList;
    }
}
