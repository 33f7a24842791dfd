/*
 * Fields a browse filter can name; STUB_OR_NON_STUB_HIT_DOC_ID is the single member.
 */
namespace databrowseMsg
{
    public enum FilteredBrowseField
    {
        STUB_OR_NON_STUB_HIT_DOC_ID
    }
}
