/*
 * Reports a long error code and its text for one generic entity.
 */
namespace AppMsg
{
    public class GenericEntityResponse
    {
        public long errorCode;
        public string errorString;
        public CvEntitiesMsg.GenericEntity entity;
    }
}
