/*
 * Request kinds; because each member is an Enum, it fits the requestType parameter of
 * IQueryLayer.Execute.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public enum RequestType
        {
            select,
            ReqFacet,
            CREATECORE,
            DELETECORE,
            MANAGEDS,
            GETJDBCDRIVERS,
            SCHEDULE
        }
    }
}
