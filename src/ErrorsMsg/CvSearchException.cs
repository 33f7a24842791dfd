/*
 * Search error key with one member at 1, so a default 0 matches nothing.
 */
namespace ErrorsMsg
{
    public enum CvSearchException
    {
        E_FAILED_TO_GET_ANALYTICS_STATUS = 1
    }
}
