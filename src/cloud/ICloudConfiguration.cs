/*
 * Cloud configuration contract in which the cloud info, node, role and reconfigure operations each
 * take a user id. OverrideDefaultAuthModule swaps in an IImpersonateCloudUser implementation.
 */
namespace com.pelvevel.biz.cloud
{
    public interface ICloudConfiguration
    {
        void OverrideDefaultAuthModule(IImpersonateCloudUser impersonateCloudInfo);
        AppMsg.CloudOperationResp UpdateCloudInfo(int userId, AppMsg.CloudInfo cloudInfo, bool async);
        AppMsg.GenericResp UpdateNodeOperation(int userId, AppMsg.NodeOperation nodesInfo);
        AppMsg.GenericResp UpdateRoles(int userId, AppMsg.RoleOperation rolesInfo);
        AppMsg.GenericResp ReconfigureCloud(int inputUserId, AppMsg.CloudInfo cloudInfo);
    }
}
