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
    }
}
