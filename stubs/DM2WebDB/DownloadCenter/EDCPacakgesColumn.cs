// Stand-in for the management server's download-center package columns.
namespace DM2WebDB.DownloadCenter
{
    public enum EDCPacakgesColumn
    {
        PackageId,
        PackageHandle,
        PkgPlatformMappingId,
        PlatformId,
        CategoryName,
        SubCategoryName,
        Type,
        ProductVersionName,
        PackageSizeInBytes,
        CreateTime,
        ModifyTime
    }
}
