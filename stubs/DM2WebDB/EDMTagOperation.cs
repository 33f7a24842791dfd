// Stand-in for the management server's tag operations.
namespace DM2WebDB
{
    public enum EDMTagOperation
    {
        DM_TAGGING_ADD_TAGS,
        DM_TAGGING_REMOVE_TAGS,
        edmTagAddDocument
    }
}
