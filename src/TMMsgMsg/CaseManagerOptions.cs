/*
 * Case manager options; holds only a media agent entity.
 */
namespace TMMsgMsg
{
    public class CaseManagerOptions
    {
        public CvEntitiesMsg.MediaAgentEntity mediaAgent;
    }
}
