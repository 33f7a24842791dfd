
namespace com.pelvevel.biz.dataService
{
    /// <summary>
    /// Impl used to get annotation related data.
    /// </summary>
    public class AnnotationManagementImpl : IDataService
    {
        /// <summary>
        /// Method implementation to get whether the user can manage annotations.
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="ccn"></param>
        /// <param name="userGUID"></param>
        public void execute(ref DM2ContentIndexingMsg.DataServiceResp resp, int ccn, string userGUID)
        {
            // Defaults to false so the response is not left holding an earlier value. It is
            // overwritten right away by the database answer, and an exception from that call
            // leaves it false.
            resp.annotationManagement = false;

            DM2WebDB.dmSecurity dm2web_sp_utils = new DM2WebDB.dmSecurity();
            resp.annotationManagement = dm2web_sp_utils.CanUserManageAnnotation(userGUID);
        }
        public void refresh()
        {
        }
    }
}
