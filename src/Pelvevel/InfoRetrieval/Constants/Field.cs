/*
 * Names of the index fields that hold item permissions: whether permissions are set, whether they
 * inherit from the parent, a compare result, and view and edit grants and denials.
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public static class Field
        {
            public const string IS_PERMISSION_SET = "IS_PERMISSION_SET";
            public const string INHERIT_FROM_PARENT = "INHERIT_FROM_PARENT";
            public const string COMPARE_RESULT = "COMPARE_RESULT";
            public const string VIEW_USER_PERMISSIONS = "VIEW_USER_PERMISSIONS";
            /// <summary>
            /// Users and groups each get four fields: view and edit, each either granted or denied.
            /// All eight fields follow one naming pattern, so adding a right means adding four
            /// names.
            /// </summary>
            public const string EDIT_USER_PERMISSIONS = "EDIT_USER_PERMISSIONS";
            public const string DENY_VIEW_USER_PERMISSIONS = "DENY_VIEW_USER_PERMISSIONS";
            public const string DENY_EDIT_USER_PERMISSIONS = "DENY_EDIT_USER_PERMISSIONS";
            public const string VIEW_GROUP_PERMISSIONS = "VIEW_GROUP_PERMISSIONS";
            public const string EDIT_GROUP_PERMISSIONS = "EDIT_GROUP_PERMISSIONS";
            public const string DENY_VIEW_GROUP_PERMISSIONS = "DENY_VIEW_GROUP_PERMISSIONS";
            public const string DENY_EDIT_GROUP_PERMISSIONS = "DENY_EDIT_GROUP_PERMISSIONS";
        }
    }
}
