/*
 * Returns archive client infos alongside a GenericResp error.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetArchivingClientsResponse
    {
        public GenericResp errorResp;
        public List<ArchiveClientInfo> archiveclientInfo;
    }
}
