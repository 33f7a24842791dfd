namespace DM2AuthMsg
{
    public enum PermissionState
    {
        CV_PERMISSION_ALLOWED = 1
    }
}
