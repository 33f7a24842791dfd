/*
 * Wraps the UserEntity whose capabilities are being asked about.
 */
namespace AppMsg
{
    public class UserCapability
    {
        public CvEntitiesMsg.UserEntity user;
    }
}
