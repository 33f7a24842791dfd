/*
 * Web service error codes: ErrNone is 0 and the failures run 1 to 9. ErrInvalid is 8 even though
 * it is declared after ErrNone.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum CVWebSvcErrors
    {
        ErrInvalidArg = 1,
        ErrNoFound = 2,
        GetProjectFailed = 3,
        ErrNoSource = 4,
        ErrNoResource = 5,
        ErrFailToCreateReviewset = 6,
        ErrFailToProcessTask = 7,
        ErrNone = 0,
        ErrInvalid = 8,
        ErrTaskOwnerNotFound = 9
    }
}
