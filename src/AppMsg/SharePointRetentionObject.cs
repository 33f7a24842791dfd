/*
 * Names one SharePoint retention object by its GUID string.
 */
namespace AppMsg
{
    public class SharePointRetentionObject
    {
        public string objectGUID;
    }
}
