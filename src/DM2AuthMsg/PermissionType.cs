namespace DM2AuthMsg
{
    public enum PermissionType
    {
        CV_PERMISSION_DATA_DELETION = 1
    }
}
