/*
 * Lists two group filter choices: ShowAssociatedGroups as 0 and ShowAssociatedOrUnassociatedGroups
 * as 1.
 */
namespace AppMsg
{
    public enum UserGroupFilterFlag
    {
        ShowAssociatedGroups,
        ShowAssociatedOrUnassociatedGroups
    }
}
