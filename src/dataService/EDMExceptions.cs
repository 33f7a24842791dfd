/*
 * Error kinds of the data service; GenericError is its single member.
 */
namespace com.pelvevel.biz.dataService
{
    public enum EDMExceptions
    {
        GenericError
    }
}
