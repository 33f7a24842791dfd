/*
 * Declares one permission type, CV_PERMISSION_DATA_DELETION, equal to 0.
 */
namespace CvEntitiesMsg
{
    public enum PermissionType
    {
        CV_PERMISSION_DATA_DELETION = 0
    }
}
