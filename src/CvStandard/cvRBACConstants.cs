/*
 * Nests a permission enum whose only member, CV_PERM_DOWNLOADCENTER_ADMIN, equals 1.
 */
namespace CvStandard
{
    public static class cvRBACConstants
    {
        public enum cv_RBAC_Perm
        {
            CV_PERM_DOWNLOADCENTER_ADMIN = 1
        }
    }
}
