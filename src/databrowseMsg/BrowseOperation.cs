/*
 * Browse operations; SUBCLIENT_CONTENT_SUMMARY, value 0, is the single member.
 */
namespace databrowseMsg
{
    public enum BrowseOperation
    {
        SUBCLIENT_CONTENT_SUMMARY = 0
    }
}
