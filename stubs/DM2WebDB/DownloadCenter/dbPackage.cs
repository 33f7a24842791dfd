// Stand-in for the management server's download-center packages table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbPackage
    {
        // Packages are dcPackage rows with the columns of EDCPacakgesColumn and downloadType.
        public DataTable GetDCPackages(int packageId, int platformId, string downloadType)
        {
            return WebDbStore.EnumTable(typeof(EDCPacakgesColumn), WebDbStore.Select("dcPackage", "PackageId", packageId).Where(p => (platformId == 0 || WebDbStore.Int(p, "PlatformId") == platformId)
                && (string.IsNullOrEmpty(downloadType) || WebDbStore.Str(p, "downloadType") == downloadType)), EDCPacakgesColumn.CreateTime, typeof(string), EDCPacakgesColumn.ModifyTime, typeof(string), EDCPacakgesColumn.Type, typeof(string));
        }

        public void UpdatePackagePlatformReadmeUpdateTime(int packagePlatformMappingId)
        {
            WebDbStore.Update("dcPackage", new object[] { "PkgPlatformMappingId", packagePlatformMappingId }, "readmeUpdateTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        /// <summary>Where the package's build for the platform lies (the first platform of the package when none is given), with its repositories; null when there is none.</summary>
        public AppMsg.DCPlatform GetPackagePlatformInfo(int packageId, int platformId, string packageDownloadType)
        {
            Dictionary<string, string> p = WebDbStore.Select("dcPackage", "PackageId", packageId).FirstOrDefault(r => (platformId <= 0 || WebDbStore.Int(r, "PlatformId") == platformId)
                && (string.IsNullOrEmpty(packageDownloadType) || WebDbStore.Str(r, "downloadType") == packageDownloadType));
            dbDCLookupEntity repositories = new dbDCLookupEntity();
            return p == null ? null : new AppMsg.DCPlatform
            {
                id = WebDbStore.Int(p, "PlatformId"), pkgPlatformMapId = WebDbStore.Int(p, "PkgPlatformMappingId"), location = WebDbStore.Str(p, "location"), readMeLocation = WebDbStore.Str(p, "readMeLocation"),
                pkgRepository = repositories.getPackageRepository(WebDbStore.Int(p, "repositoryId")), readmeRepository = repositories.getPackageRepository(WebDbStore.Int(p, "readmeRepositoryId"))
            };
        }

        public AppMsg.DCPlatform GetPackagePlatformInfo(int packageId, int platformId, string packageDownloadType, out DateTime packagePublishDate)
        {
            long published;
            long.TryParse(WebDbStore.Value("dcPackage", "publishTime", "PackageId", packageId, "PlatformId", platformId), out published);
            packagePublishDate = DateTimeOffset.FromUnixTimeSeconds(published).UtcDateTime;
            return GetPackagePlatformInfo(packageId, platformId, packageDownloadType);
        }
    }
}
