/*
 * Auxiliary copy settings: all copies or not, stream limits, and media agent.
 */
namespace TMMsgMsg
{
    public class AuxcopyOption
    {
        public bool allCopies, useMaximumStreams;
        public int maxNumberOfStreams;
        public CvEntitiesMsg.MediaAgentEntity mediaAgent;
    }
}
