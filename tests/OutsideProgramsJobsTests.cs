using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The jobs that run through the stand-ins of outside programs and services: the zip program (G10), the browse
    /// service (G6), the recall service (R8) and the database's SQL (R11, D16).</summary>
    [Collection("host")]
    public class OutsideProgramsJobsTests
    {
        /// <summary>
        /// Passed as the caller's userGuid in both recall requests.
        /// </summary>
        private const string AdminGuid = "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11";

        /// <summary>
        /// Creates a folder under the temp path named "op-" plus a new GUID, so runs never share
        /// files. It writes each relative path given as a file holding "content of " and that path.
        /// A nested name such as "sub/c.txt" gets its directory created first. With no arguments
        /// the path is returned but no folder is created.
        /// </summary>
        private static string Folder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "op-" + Guid.NewGuid().ToString("N"));
            foreach (string f in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, f)));
                File.WriteAllText(Path.Combine(folder, f), "content of " + f);
            }
            return folder;
        }

        // The entry names of a zip the zip program writes, once it is whole.
        private static string[] Entries(string zip)
        {
            // Makes up to 51 attempts, 100 ms apart. While i is below 50, any exception (zip
            // missing or half-written) is swallowed and retried. At i = 50 the filter is false and
            // the exception escapes, failing the test. The names are sorted so the assertions
            // don't depend on the order inside the zip.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(zip))
                        return archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
                }
                catch (Exception) when (i < 50)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void ZipProgramPacksTheListedFilesAndTheRestoredFilesOfADownload()
        {
            string folder = Folder("a.txt", "b.txt", "c.txt");
            // Only two of the three files are listed, so c.txt must stay out of list.zip.
            File.WriteAllLines(Path.Combine(folder, "list.txt"), new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") });
            const string req = "<RestoreToZipRequest><zipMode>{0}</zipMode><downloadID>{1}</downloadID><siteMode>{2}</siteMode><txtFileLocation>{3}</txtFileLocation><cabFileLocation>{4}</cabFileLocation></RestoreToZipRequest>";
            // ZipTxt mode with an empty download ID and cab location; the next assertion expects
            // the zip beside the list and named after it, so list.txt gives list.zip.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/utils/StartRestoreToZIP", string.Format(req, "ZipTxt", "", "INDEXER", Path.Combine(folder, "list.txt"), "")));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Entries(Path.Combine(folder, "list.zip")));
            // The second list names c.txt and the first zip itself, and that zip is also passed as
            // cabFileLocation. USER mode is then expected to write more.zip holding c.txt plus the
            // entries of list.zip, not list.zip as one entry.
            File.WriteAllLines(Path.Combine(folder, "more.txt"), new[] { Path.Combine(folder, "c.txt"), Path.Combine(folder, "list.zip") });
            TestHost.Post("/utils/StartRestoreToZIP", string.Format(req, "USER", "", "INDEXER", Path.Combine(folder, "more.txt"), Path.Combine(folder, "list.zip")));
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Entries(Path.Combine(folder, "more.zip")));

            // A download is staged at op-zip/<downloadId>/sub under the restore folder. ZipRestore
            // for that ID is expected to write <restore folder>\<downloadId>.zip and keep the
            // "sub/" prefix in the entry names.
            string downloadId = Guid.NewGuid().ToString(), restored = Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), "op-zip", downloadId, "sub");
            Directory.CreateDirectory(restored);
            File.WriteAllText(Path.Combine(restored, "d.txt"), "restored");
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/utils/StartRestoreToZIP", string.Format(req, "ZipRestore", downloadId, "EDISCOVERY", "", "")));
            Assert.Equal(new[] { "sub/d.txt" }, Entries(DM2WebLib.dmConf.getRestoreFolderPath() + "\\" + downloadId + ".zip"));
        }

        [Fact]
        public void BrowseAnswersOnePageOfTheFolderAsked()
        {
            // The folder holds three items (a.txt, b.txt and the sub folder), so with pageSize 2
            // page 0 has 2 items and page 1 has 1; currentPage counts from 0.
            string folder = Folder("a.txt", "b.txt", "sub/c.txt");
            const string req = "<WebServiceReq><browseAdvanced><srcPath>{0}</srcPath></browseAdvanced><header><appTypeId>29</appTypeId><clientId>4</clientId><clientName>fileserver1</clientName>"
                + "<mode>Compliance</mode><serviceType>1</serviceType><impersonateUserToken>admin</impersonateUserToken></header><pageSize>2</pageSize><currentPage>{1}</currentPage></WebServiceReq>";
            string first = TestHost.Post("/BrowseImpl/doWebService", string.Format(req, folder, 0)), second = TestHost.Post("/BrowseImpl/doWebService", string.Format(req, folder, 1));
            Assert.Equal(2, Regex.Matches(first, "<BrowseItem").Count);
            Assert.Equal(1, Regex.Matches(second, "<BrowseItem").Count);
            Assert.Contains("<requestedSrcPath>" + folder + "</requestedSrcPath>", second);
            // A folder that does not exist is expected to answer error code 9212 in the body,
            // while Post still demands HTTP 200.
            Assert.Contains("<errorCode>9212</errorCode>", TestHost.Post("/BrowseImpl/doWebService", string.Format(req, folder + "-gone", 0)));
            // An end user's browse takes the class of its app type: the mail class (137) asks no end-user check, the base class (29, of no family) refuses.
            string endUser = req.Replace("<mode>Compliance", "<mode>EndUser");
            // Replacing ">29<" touches only appTypeId, the one element whose value is 29.
            string mail = TestHost.Post("/BrowseImpl/doWebService", string.Format(endUser.Replace(">29<", ">137<"), folder, 0));
            Assert.Equal(2, Regex.Matches(mail, "<BrowseItem").Count);
            Assert.Contains("<errorCode>9213</errorCode>", TestHost.Post("/BrowseImpl/doWebService", string.Format(endUser, folder, 0)));
        }

        [Fact]
        public void RecallCopiesTheArchivedItemAndRestoresIt()
        {
            // The {0} in the first item's id is all that differs between the two calls: 17 to
            // retrieve, 9 to restore. The ampersands of the cvrecall query are escaped as &amp;
            // because the URL sits inside XML.
            const string url = "<OpenFileReq><appTypeId>33</appTypeId><fileParams><CommonDataItem><id>{0}</id><name>cvrecall://ma/item?CommCellNumber=2&amp;AFileNumber=6101&amp;AFileOffset=512&amp;ItemName=ledger.csv&amp;AppId=11</name></CommonDataItem>"
                + "<CommonDataItem><id>2</id><name>op-ledger</name></CommonDataItem></fileParams><userInformation><userGuid>" + AdminGuid + "</userGuid></userInformation></OpenFileReq>";
            string retrieved = TestHost.Post("/Restore/RetrieveIem", string.Format(url, 17));
            // Retrieving is expected to answer the item's name from ItemName and a size of 49
            // bytes.
            Assert.Contains("<fileName>ledger.csv</fileName><fileSize>49</fileSize>", retrieved);
            // The regex needs errLogMessage directly followed by errorCode 0, and its text must
            // parse as a GUID. A missing match gives an empty string, which fails TryParse.
            Assert.True(Guid.TryParse(Regex.Match(TestHost.Post("/Restore/RestoreItem", string.Format(url, 9)), "<errLogMessage>([^<]*)</errLogMessage><errorCode>0</errorCode>").Groups[1].Value, out _));
        }

        [Fact]
        public void PackageImportIndexesThePackagesTheDatabaseSelects()
        {
            // A new core name per run keeps earlier runs' documents out of the query; the URL uses
            // the IndexServerPort that TestSettings picked.
            string core = "oppkg" + Guid.NewGuid().ToString("N"), index = "http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "") + "/solr";
            // Integer division by 10 gives package IDs 9501, 9501 and 9502. Package 9501 thus has
            // mappings 95011 and 95012, and package 9502 has 95021.
            foreach (int mapping in new[] { 95011, 95012, 95021 })
            {
                WebDbStore.Insert("DCPackages", "packageid", mapping / 10, "packageplatformmappingid", mapping, "packagename", "op-" + mapping);
                WebDbStore.Insert("DCPackagePlatform", "PackageId", mapping / 10, "packageplatformmappingid", mapping);
            }
            // Both packages are asked for, with 95012 listed in pkgPlatformMapIDs. The assertions
            // below expect 95011 and 95021 indexed and 95012 left out.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/SolrPackageImporterWebServer/executeSP", "<RestorePackageRequest><host><URL>" + index + "</URL><Context>" + core
                + "</Context></host><opType>Import</opType><packageIDs>9501,9502</packageIDs><pkgPlatformMapIDs>95012</pkgPlatformMapIDs><softDelete>false</softDelete></RestorePackageRequest>"));
            using (HttpClient http = new HttpClient())
            {
                // Queries every document of the new core as JSON; package names are matched as
                // quoted JSON strings.
                string imported = http.GetStringAsync(index + "/" + core + "/select?q=*:*&wt=json").Result;
                Assert.Contains("\"op-95011\"", imported);
                Assert.Contains("\"op-95021\"", imported);
                Assert.DoesNotContain("\"op-95012\"", imported);
            }
        }
    }
}
