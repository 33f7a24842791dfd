/*
 * Role template data holding a single description string.
 */
namespace IdxMetadataMsg
{
    public class AzureADDirRoleTemplateData
    {
        public string description;
    }
}
