// Stand-in for the management server's columns of a browse-clients result.
namespace DM2WebDB
{
    public enum BrowseClientColumns
    {
        clientId,
        instanceId,
        backupsetId,
        subClientId,
        appTypeId,
        contents,
        clientName,
        clientHostName,
        MB_NFS_Guid
    }
}
