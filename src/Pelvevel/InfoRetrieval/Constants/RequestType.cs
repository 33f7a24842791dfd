namespace Pelvevel.InfoRetrieval.Constants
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
