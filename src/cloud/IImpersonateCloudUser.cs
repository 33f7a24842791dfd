/*
 * Supplies a user id and session token, plus a flag that skips impersonation.
 */
namespace com.pelvevel.biz.cloud
{
    #region interface
    public interface IImpersonateCloudUser
    {
        int GetUserId();
        string GetSessionToken();
        bool IgnoreImpersonate();
    }
    #endregion
}
