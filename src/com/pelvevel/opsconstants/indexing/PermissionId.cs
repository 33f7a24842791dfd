namespace com.pelvevel.opsconstants.indexing
{
    /// <summary>
    /// Permissions on indexing entities (data sources), as security checks take them.
    /// </summary>
    public enum PermissionId
    {
        MANAGE_UPLOAD_EDIT = 1
    }
}
