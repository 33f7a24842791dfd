/*
 * Asks for annotations by container GUID and result set id.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetAnnotationReq
    {
        public string containerGuid;
        public string resultSetID;
    }
}
