namespace com.pelvevel.biz
{
    public enum CvPredefinedPermissions
    {
        CV_PERMISSION_BROWSE,
        CV_PERMISSION_EDIT,
        CV_PERMISSION_VIEW,
        CV_PERMISSION_READ,
        CV_PERMISSION_DELETE,
        CV_PERMISSION_DELETE_METADATA_TABLE
    }
}
