/*
 * Lists the client entities held as a cloud's proxy servers.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GeneralCloudProperties
    {
        public List<CvEntitiesMsg.ClientEntity> proxyServers;
    }
}
