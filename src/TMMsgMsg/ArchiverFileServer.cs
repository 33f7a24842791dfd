/*
 * Holds the subclient entity of an archiving file server.
 */
namespace TMMsgMsg
{
    public class ArchiverFileServer
    {
        public CvEntitiesMsg.SubClientEntity subclientInfo;
    }
}
