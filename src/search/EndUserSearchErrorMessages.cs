/*
 * Declares two messages valued 0 and 1 in declaration order.
 */
namespace com.pelvevel.biz.search
{
    public enum EndUserSearchErrorMessages
    {
        INCORRECT_SERVICE_USER_CREDENTIAL,
        INCORRECT_DOMINO_USER_CREDENTIAL
    }
}
