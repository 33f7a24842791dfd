/*
 * Content type enum; cvSharePointContentType_Sharepoint is its only member.
 */
namespace AppMsg
{
    public enum SharePointContentType
    {
        cvSharePointContentType_Sharepoint
    }
}
