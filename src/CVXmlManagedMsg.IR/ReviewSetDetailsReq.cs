/*
 * Asks for review-set details by export id and container GUID, or only for a status check.
 */
namespace CVXmlManagedMsg.IR
{
    public class ReviewSetDetailsReq
    {
        public bool isStatusCheck;
        public string exportId;
        public string containerGuid;
    }
}
