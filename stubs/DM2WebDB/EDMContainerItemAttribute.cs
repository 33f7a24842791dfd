// Stand-in for the management server's container item attributes.
namespace DM2WebDB
{
    public enum EDMContainerItemAttribute
    {
        eREVIEWSET_ATTR_ITEM_UPLOAD_TO_IDX_PENDING,
        eREVIEWSET_ATTR_ITEM_UPLOAD_COMPLETE,
        eREVIEWSET_ATTR_ITEM_UPLOAD_PENDING
    }
}
