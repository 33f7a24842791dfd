/*
 * Wraps one member server as a generic client entity.
 */
namespace AppMsg
{
    public class MemberServer
    {
        public CvEntitiesMsg.GenericEntity client;
    }
}
