/*
 * Holds the inputs for opening a file: app type, client, file parameters, offset, request id,
 * response file name and user.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class OpenFileReq
    {
        public int appTypeId;
        public ClientItem client;
        public List<CommonDataItem> fileParams;
        public int offset;
        public string requestId;
        public string responseFileName;
        public UserInfo userInformation;
    }
}
