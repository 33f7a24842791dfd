/*
 * Adds nothing to DCCategory, so it carries exactly DCCategory's members.
 */
namespace AppMsg
{
    public class DCSubCategory : DCCategory
    {
    }
}
