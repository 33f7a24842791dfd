namespace com.pelvevel.biz
{
    /// <summary>Permission ids; browse, view, edit and delete are the ids Constants gives them.</summary>
    public enum CvPredefinedPermissions
    {
        CV_PERMISSION_BROWSE = 13,
        CV_PERMISSION_EDIT = 34,
        CV_PERMISSION_VIEW = 31,
        CV_PERMISSION_READ,
        CV_PERMISSION_DELETE = 35,
        CV_PERMISSION_DELETE_METADATA_TABLE
    }
}
