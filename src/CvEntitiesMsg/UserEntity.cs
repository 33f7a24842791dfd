/*
 * Identifies a user by type, id, name, GUID and session id.
 */
namespace CvEntitiesMsg
{
    public class UserEntity
    {
        public EntityType _type_;
        public int userId;
        public string userName, userGUID, sessionId;
    }
}
