/*
 * QSDKService has an empty constructor, and Restore_To_WebServer has an empty body that returns
 * immediately.
 */
using CvDotNetCoreStub;

namespace pelvevel.DM2Service
{
    public class QSDKService
    {
        public QSDKService()
        {
        }
        #region Restore
        public void Restore_To_WebServer()
        {
        }
        #endregion
    }
}
