/*
 * Browse request message naming the operation and the entity it targets.
 */
namespace databrowseMsg
{
    public class BrowseRequest
    {
        public BrowseOperation opType;
        public CvEntitiesMsg.GenericEntity entity;
    }
}
