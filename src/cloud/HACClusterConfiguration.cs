using System;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// Settings of the nodes of a high-availability (coordination) cluster: the names each setting
    /// carries in requests and on the node.
    /// </summary>
    public static class HACClusterConfiguration
    {
        public class NodeProperty
        {
            [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
            public class NodePropertyAttribute : Attribute
            {
                public string ClientName { get; set; }

                public string ServerName { get; set; }
            }

            public enum NodeName
            {
                [NodePropertyAttribute(ClientName = "zkDataPort", ServerName = "zkDataPort")]
                DATA_PORT,
                [NodePropertyAttribute(ClientName = "zkListenerPort", ServerName = "zkListenerPort")]
                LISTENER_PORT,
                [NodePropertyAttribute(ClientName = "zkElectionPort", ServerName = "zkElectionPort")]
                ELECTION_PORT,
                [NodePropertyAttribute(ClientName = "zkServerId", ServerName = "zkMyId")]
                SERVER_ID,
                [NodePropertyAttribute(ClientName = "zkDataDir", ServerName = "zkDataDir")]
                DATA_DIRECTORY
            }

            public static string GetServerName(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().ServerName;
            }
        }
    }
}
