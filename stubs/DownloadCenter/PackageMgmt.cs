// Stand-in for the download center's package management service, which signs in to a remote content
// store (an outside server, not reachable here): the sign-in answers with an error and no token.
using System.Collections.Generic;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.downloadCenter
{
    public class PackageMgmt
    {
        private const int errorGeneric = 15101;

        public CheckCredentialResp DCLoginContentStore(int repositoryId)
        {
            return new CheckCredentialResp
            {
                errList = new List<Error> { new Error { errorCode = errorGeneric, errLogMessage = "Content store of repository " + repositoryId + " is not reachable" } }
            };
        }
    }
}
