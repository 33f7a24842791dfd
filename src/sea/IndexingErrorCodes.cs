/*
 * Ten error codes valued 0 to 9 in declaration order, UserInfoEmpty first; inserting a member
 * shifts every later value.
 */
namespace com.pelvevel.biz.sea
{
    public enum IndexingErrorCodes
    {
        UserInfoEmpty,
        InvalidDatasourceIdInput,
        UserNoPermissionForDS,
        RestrictedDataSourceType,
        InternalErrorCode,
        InvalidCIServer,
        NodeRestUnreachable,
        CollectionDataDelete,
        UnableToFindSolrResp,
        CoreAlreadyExistsErrorCode
    }
}
