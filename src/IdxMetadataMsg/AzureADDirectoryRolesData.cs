/*
 * Directory role fields made of three strings: description, members and template id.
 */
namespace IdxMetadataMsg
{
    public class AzureADDirectoryRolesData
    {
        public string description, members, roleTemplateId;
    }
}
