/*
 * Validates and applies the configuration of a coordination-service cluster. Validation only
 * requires that each listed node carries a valid operation type and a client id above zero, and it
 * leaves roles unchecked. Applying walks the nodes and renames each request setting to the name
 * the node uses, through the NodeName attributes. It then sends the renamed settings to the node's
 * client and records a status for each node. A CustomException ends the walk and becomes the
 * response's error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// A high-availability (coordination) cluster: its nodes get the coordination service with their
    /// settings, under the names each setting carries in requests and on the node. It holds no roles.
    /// </summary>
    public class HACClusterConfiguration : BaseCloudConfiguration
    {
        public HACClusterConfiguration(AppMsg.CloudServerType servertype) : base(servertype)
        {
        }

        protected override bool DoCustomCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo)
        {
            // No meta properties are passed; the result is true unless a node check throws.
            return DoCustomNodeOperationValidation(inpCloudInfo.cloudInfoEntity.cloudId, inpCloudInfo.cloudNodes, null);
        }

        protected override bool DoCustomNodeOperationValidation(int cloudId, List<AppMsg.CloudNodeInfo> nodesInfo, Dictionary<string, object> metaProperties)
        {
            // Failures are thrown, not returned, as code 12721 or 12742; a null node list passes
            // both checks.
            if (nodesInfo != null && nodesInfo.Exists(item => !IsValidCloudOpType(item.opType)))
                throw new CustomException(12721, "Invalid operation type provided for node operation");
            if (nodesInfo != null && nodesInfo.Exists(item => item.nodeClientEntity == null || item.nodeClientEntity.clientId <= 0))
                throw new CustomException(12742, "Node information not supplied");
            return true;
        }

        /// <summary>
        /// Role lists are accepted as they are, including null.
        /// </summary>
        protected override bool DoCustomRoleOperationValidation(int cloudId, List<AppMsg.RoleBasedInfo> rolesInfo)
        {
            return true;
        }

        // Each node not removed gets the coordination service with its settings under their node names; the node is then recorded OK, else FAILED.
        protected override AppMsg.CloudOperationResp UpdateCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            AppMsg.CloudOperationResp resp = new AppMsg.CloudOperationResp();
            // Keys are request-side names and values are node-side names; for example, a setting
            // named zkServerId is sent as zkMyId. ToDictionary throws if two members share a
            // ClientName.
            Dictionary<string, string> names = Enum.GetValues(typeof(NodeProperty.NodeName)).Cast<NodeProperty.NodeName>().ToDictionary(n => n.GetCustomAttributes<NodeProperty.NodePropertyAttribute>().ClientName, NodeProperty.GetServerName);
            try
            {
                // Nodes marked DELETE get no settings and no status update; a null node list means
                // no client calls and an empty response.
                foreach (AppMsg.CloudNodeInfo node in (cloudInfo.cloudNodes ?? new List<AppMsg.CloudNodeInfo>()).Where(n => n.opType != CommonMsg.OperationType.DELETE))
                {
                    // Starting at FAILED means a client call that returns false or throws is
                    // recorded as a failure.
                    AppMsg.OperationStatus status = AppMsg.OperationStatus.FAILED;
                    try
                    {
                        // Only settings with a non-null name found in the map are sent, and
                        // unknown names are dropped; an empty key list is still sent when none
                        // match.
                        if (InvokeClientCode(node.nodeClientEntity.clientId, new AppMsg.KeyInfoList { keyList = (node.nodeMetaInfos ?? new List<AppMsg.NameValueMap>()).Where(m => m.name != null && names.ContainsKey(m.name))
                            .Select(m => new AppMsg.RegistryKeyInfo { keyName = names[m.name], value = m.value }).ToList() }))
                            status = AppMsg.OperationStatus.OK;
                    }
                    finally
                    {
                        // In finally, the node's status is written even when the client call
                        // throws, before the exception leaves the loop.
                        dmCloudInstance.UpdateCloudNodeStatus(cloudDbresp.CloudId, node.nodeClientEntity.clientId, status);
                    }
                }
            }
            catch (CustomException ce)
            {
                // A CustomException stops the remaining nodes; nodes already handled keep the
                // status recorded for them.
                resp.genericResp = common.utils.AddMsgGenericResp(ce.ErrorCode, ce.Message, "HACClusterConfiguration:UpdateCloudInfoInternal");
            }
            // When no CustomException occurs, this method leaves genericResp unassigned.
            return resp;
        }

        public class NodeProperty
        {
            /// <summary>
            /// Only one is allowed per enum field, so each setting has a single pair of names.
            /// </summary>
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
                /// <summary>
                /// The only setting whose node-side name differs from its request-side name.
                /// </summary>
                [NodePropertyAttribute(ClientName = "zkServerId", ServerName = "zkMyId")]
                SERVER_ID,
                [NodePropertyAttribute(ClientName = "zkDataDir", ServerName = "zkDataDir")]
                DATA_DIRECTORY
            }

            /// <summary>
            /// Node-side name of a setting, used as the map values in UpdateCloudInfoInternal.
            /// </summary>
            public static string GetServerName(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().ServerName;
            }
        }
    }
}
