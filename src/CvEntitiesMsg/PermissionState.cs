/*
 * Declares one permission state, CV_PERMISSION_ALLOWED, equal to 0.
 */
namespace CvEntitiesMsg
{
    public enum PermissionState
    {
        CV_PERMISSION_ALLOWED = 0
    }
}
