/*
 * Drives the restore, download, recall and package routes by posting XML bodies through
 * TestHost.Post, then checks the XML replies and the rows written to WebDbStore tables. The
 * helpers build the request pieces. NewContainer inserts a container row and returns its XML.
 * Items and LiveItems build result-item lists, Tag reads one element's text, and Status asks for a
 * download's job status. Tests that change the shared BatchLimit or
 * DisableAddToIndexForPowerRestores settings set them back in finally blocks, and classes in the
 * same xUnit collection do not run in parallel. Background work such as zips, mails, conversion
 * and audit indexing is awaited with loops of at most 100 checks, 100 ms apart.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The restore and download jobs (R1 to R12 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class RestoreJobsTests
    {
        /// <summary>
        /// User GUID sent as the caller in most requests and stored as the owner of every container
        /// that NewContainer inserts.
        /// </summary>
        private const string AdminGuid = "5A1F0C2E-7B3D-4E6A-9C1B-2D8F4A6E0B11";

        /// <summary>
        /// Inserts a container row and returns a container element holding only its id and guid.
        /// Callers rename it with Replace("container&gt;", ...), which changes both the opening and
        /// the closing tag because both end in "container&gt;".
        /// </summary>
        private static string NewContainer(int entityType)
        {
            int id = WebDbStore.NewId("container", "containerId");
            // The id and a fresh GUID make the guid unique across runs, so it also serves as the
            // container name without clashing with rows from earlier runs.
            string guid = "RJ-" + id + "-" + System.Guid.NewGuid().ToString("N");
            WebDbStore.Insert("container", "containerId", id, "containerGuid", guid, "containerName", guid, "entityType", entityType, "userGuid", AdminGuid);
            return "<container><containerId>" + id + "</containerId><containerGuid>" + guid + "</containerGuid></container>";
        }

        /// <summary>
        /// Wraps one GResultItem per name in a resultItem list under the element named by tag. The
        /// index i gives aFileId 700+i and aFileOffset 100*i, so ("x", "y") yields ids 700 and 701
        /// with offsets 0 and 100. Every item shares appId 11, appType 33 and commcellNo 2, and
        /// each uses its name as documentId and fileName, with filePath "/data/" plus the name. No
        /// names gives an empty resultItem.
        /// </summary>
        private static string Items(string tag, params string[] names)
        {
            return "<" + tag + "><resultItem>" + string.Concat(names.Select((n, i) => "<GResultItem><aFileId>" + (700 + i) + "</aFileId><aFileOffset>" + (100 * i)
                + "</aFileOffset><appId>11</appId><appType>33</appType><commcellNo>2</commcellNo><documentId>" + n + "</documentId><fileName>" + n
                + "</fileName><filePath>/data/" + n + "</filePath></GResultItem>")) + "</resultItem></" + tag + ">";
        }

        /// <summary>
        /// Returns the text of the first element named tag that has no child markup. A failed Match
        /// gives an empty group value, so an absent tag returns "" and a following int.Parse fails.
        /// </summary>
        private static string Tag(string xml, string tag)
        {
            return Regex.Match(xml, "<" + tag + ">([^<]*)</" + tag + ">").Groups[1].Value;
        }

        private static string Status(string downloadId)
        {
            // Returns the raw reply, such as "<EJobStatus>Running</EJobStatus>", so callers
            // compare whole strings.
            return TestHost.Post("/DownLoad/GetAndUpdateDownloadStatus", "<RestoreDownloadRequest><downloadId>" + downloadId
                + "</downloadId></RestoreDownloadRequest>");
        }

        /// <summary>
        /// A restore is first added as items under a search and then started for two commcells in
        /// one request.
        /// </summary>
        [Fact]
        public void AddRestoreItemsSubmitsAJobThatStartRestoreProcessStartsOnceForBothCommCells()
        {
            // The request carries the user, a fresh container and two items. The reply's searchId
            // is later used as a job_id.
            string added = TestHost.Post("/Restore/addRestoreItems", "<RestoreItemsRequest><request><userguid>" + AdminGuid + "</userguid>" + NewContainer(3)
                + Items("listOfItems", "r1-a.txt", "r1-b.txt") + "</request></RestoreItemsRequest>");
            string searchId = Tag(added, "searchId");
            Assert.True(int.Parse(searchId) > 0, added);
            // Follows job_id = searchId to the job's taskId and then to that task's itemsXml, so
            // the added items are kept on the job's task.
            string items = WebDbStore.Value("task", "itemsXml", "taskId", WebDbStore.Value("job", "taskId", "job_id", searchId));
            Assert.Contains("/data/r1-a.txt", items);
            Assert.Contains("/data/r1-b.txt", items);

            // Template whose {0} takes the commcell number. The rest of the XML has no braces, so
            // string.Format touches nothing else.
            string data = "<StartPowerRestoreReqData><commCellNo>{0}</commCellNo><userGUID>" + AdminGuid + "</userGUID><startPowerRequest><searchId>" + searchId
                + "</searchId><appType>29</appType></startPowerRequest></StartPowerRestoreReqData>";
            string started = TestHost.Post("/Restore/startRestoreProcess", "<StartPowerRestoreReq><siteMode>SEARCH</siteMode><startPowerRestoreReqData>"
                + string.Format(data, 2) + string.Format(data, 3) + "</startPowerRestoreReqData></StartPowerRestoreReq>");
            // Reads every jobId in the reply, one for each request entry, here commcells 2 and 3.
            string[] jobIds = Regex.Matches(started, "<jobId>(\\d+)</jobId>").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(2, jobIds.Length);
            // Both entries get the same job, so the search is started once rather than once per
            // commcell.
            Assert.Equal(jobIds[0], jobIds[1]);
            // The started job's task XML names the search it came from.
            Assert.Contains("<searchId>" + searchId + "</searchId>", WebDbStore.Value("task", "xml", "taskId", WebDbStore.Value("job", "taskId", "job_id", jobIds[0])));
            // Replace swaps the searchId text between '>' and '<' for 97531, which the user has no
            // search of. The error string repeats that id.
            Assert.Contains("<errorCode>2</errorCode><errorString>No search 97531 of the user</errorString>", TestHost.Post("/Restore/startRestoreProcess",
                "<StartPowerRestoreReq><siteMode>SEARCH</siteMode><startPowerRestoreReqData>" + string.Format(data, 2).Replace(">" + searchId + "<", ">97531<") + "</startPowerRestoreReqData></StartPowerRestoreReq>"));

            // An empty userguid is refused with code 1006.
            Assert.Contains("<errorCode>1006</errorCode>", TestHost.Post("/Restore/addRestoreItems", "<RestoreItemsRequest><request><userguid></userguid>"
                + Items("listOfItems", "r1-c.txt") + "</request></RestoreItemsRequest>"));
        }

        /// <summary>
        /// The restore is added and started in one call for a review set.
        /// </summary>
        [Fact]
        public void RestoreByGResultItemAddsAndStartsTheRestoreOfAReviewSet()
        {
            // The container is marked as a review set by appending containerType ENTITY_REVIEW.
            string set = NewContainer(9).Replace("</container>", "<containerType>ENTITY_REVIEW</containerType></container>");
            // Both items are new to this fresh set, so both get resultSetItem rows before the job
            // starts.
            string resp = TestHost.Post("/Restore/restoreByGResultItem", "<RestoreItemsRequest>" + Items("restoreItems", "r1g-a.txt", "r1g-b.txt") + set + "</RestoreItemsRequest>");
            string jobId = Tag(resp, "jobId");
            Assert.True(int.Parse(jobId) > 0, resp);
            // The items without a row of the review set are added to it first.
            Assert.Equal(2, WebDbStore.Select("resultSetItem", "containerGuid", Tag(set, "containerGuid")).Count);
            // The reply's jobId names a job row of type "Restore".
            Assert.Equal("Restore", WebDbStore.Value("job", "job_type", "job_id", jobId));
            // In batches of 2, commcell 3 of the first batch only is started as well as commcell 2 of the last.
            string limit = DM2WebLib.dmConf.GetSetting("BatchLimit", null), items = Items("restoreItems", "r1g-c.txt", "r1g-d.txt", "r1g-e.txt");
            DM2WebLib.dmConf.SetSetting("BatchLimit", "2");
            // The pattern includes documentId r1g-c, so only item c, the first of the three, moves
            // to commcell 3. With a limit of 2 the batches are {c, d} and {e}.
            items = items.Replace("2</commcellNo><documentId>r1g-c", "3</commcellNo><documentId>r1g-c");
            // The finally block restores BatchLimit even if the post throws, so later tests see
            // the old value.
            try { resp = TestHost.Post("/Restore/restoreByGResultItem", "<RestoreItemsRequest>" + items + set + "</RestoreItemsRequest>"); }
            finally { DM2WebLib.dmConf.SetSetting("BatchLimit", limit); }
            // Requires a job id starting with a nonzero digit right after commCellNo 3.
            Assert.Matches("<commCellNo>3</commCellNo><jobId>[1-9]", resp);
        }

        /// <summary>
        /// Items added with restoreType 2 become a download whose status comes from its restore
        /// job.
        /// </summary>
        [Fact]
        public void DownloadItemsBecomeADownloadWhoseStatusIsItsRestoreJobs()
        {
            string set = NewContainer(4);
            string resp = TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request>" + set + "<downLoadDesc>r2-zip</downLoadDesc><restoreType>2</restoreType><insertPoerRstReq><userguid>"
                + AdminGuid + "</userguid>" + Items("listOfItems", "r2-a.txt", "r2-b.txt") + "</insertPoerRstReq></request></RestoreDownloadRequest>");
            // The reply spells the element downLoadId, with a capital L, which differs from other
            // routes.
            string downloadId = Tag(resp, "downLoadId");
            Assert.Equal(2, WebDbStore.Select("downloadItem", "downloadId", downloadId).Count);
            // The download's RestoreJobID holds the searchId returned for the added items.
            Assert.Equal(Tag(resp, "searchId"), WebDbStore.Value("download", "RestoreJobID", "DownLoadID", downloadId));
            Assert.Equal("<EJobStatus>Running</EJobStatus>", TestHost.Post("/DownLoad/GetAndUpdateDownloadStatus", "<RestoreDownloadRequest><downloadId>" + downloadId + "</downloadId></RestoreDownloadRequest>"));
            // An unknown download id yields CV_JOB_STATUS_UNDEFINED instead of an error.
            Assert.Equal("<EJobStatus>CV_JOB_STATUS_UNDEFINED</EJobStatus>", TestHost.Post("/DownLoad/GetAndUpdateDownloadStatus", "<RestoreDownloadRequest><downloadId>no-such-download</downloadId></RestoreDownloadRequest>"));
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-" + downloadId + ".zip");
            // Writes a four-byte file that downLoadFile must return verbatim as base64.
            System.IO.File.WriteAllBytes(file, new byte[] { 80, 75, 3, 4 });
            Assert.Equal("<base64Binary>UEsDBA==</base64Binary>", TestHost.Post("/DownLoad/downLoadFile", "<RestoreDownloadRequest><path>" + file + "</path></RestoreDownloadRequest>"));
            // A path with no file yields an empty body, not an error element.
            Assert.Equal("", TestHost.Post("/DownLoad/downLoadFile", "<RestoreDownloadRequest><path>" + file + ".missing</path></RestoreDownloadRequest>"));
            // A request with no listOfItems is refused with code 9509.
            Assert.Contains("<errorCode>9509</errorCode>", TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request>" + set
                + "<restoreType>2</restoreType><insertPoerRstReq><userguid>" + AdminGuid + "</userguid></insertPoerRstReq></request></RestoreDownloadRequest>"));
            // Another user's GUID with restoreType 7 is refused with code 4003.
            Assert.Contains("<errorCode>4003</errorCode>", TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request>" + set
                + "<restoreType>7</restoreType><insertPoerRstReq><userguid>9B2E1D3F-8C4A-4F7B-8D2C-3E9A5B7F1C22</userguid>" + Items("listOfItems", "r2-c.txt")
                + "</insertPoerRstReq></request></RestoreDownloadRequest>"));
        }

        /// <summary>
        /// A shared download whose link is valid only with the token mailed for it.
        /// </summary>
        [Fact]
        public void ASharedDownloadIsValidOnlyUnderItsToken()
        {
            // restoreType 10 together with an email list, a downloadURL and type 3 makes the
            // download shared.
            string resp = TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request>" + NewContainer(4) + "<restoreType>10</restoreType><insertPoerRstReq><userguid>"
                + AdminGuid + "</userguid><downloadURL>r2s/share.do</downloadURL><emailList><EmailItem><emailId>a@example.com</emailId></EmailItem><EmailItem><emailId>b@example.com</emailId></EmailItem></emailList><type>3</type>"
                + Items("listOfItems", "r2s-a.txt", "r2s-b.txt") + "</insertPoerRstReq></request></RestoreDownloadRequest>");
            string downloadId = Tag(resp, "downLoadId");
            // The recipients are stored on the share row joined by ";".
            Assert.Equal("a@example.com;b@example.com", WebDbStore.Value("share", "emails", "downloadId", downloadId));
            // Starts the download's search on commcell 2 to get the job whose completion callback
            // sends the mail.
            string jobId = Tag(TestHost.Post("/Restore/startRestoreProcess", "<StartPowerRestoreReq><siteMode>SEARCH</siteMode><startPowerRestoreReqData><StartPowerRestoreReqData><commCellNo>2</commCellNo><userGUID>"
                + AdminGuid + "</userGUID><startPowerRequest><searchId>" + Tag(resp, "searchId") + "</searchId><appType>29</appType></startPowerRequest></StartPowerRestoreReqData></startPowerRestoreReqData></StartPowerRestoreReq>"), "jobId");
            Assert.Equal("<GenericResp><errorCode>0</errorCode></GenericResp>", TestHost.Post("/DownloadManager/OnDownloadJobComplete", "<RestoreManagerRequest><callback><jobId>" + jobId + "</jobId></callback></RestoreManagerRequest>"));
            // Single throws unless exactly one mail in MailFolder holds this download's link, and
            // the download id makes that match unique among mails left by other tests.
            string mail = System.IO.Directory.GetFiles(DM2WebLib.dmConf.GetFolderSetting("MailFolder", "Mail")).Select(System.IO.File.ReadAllText).Single(m => m.Contains("r2s/share.do?downloadId=" + downloadId));
            // The token is the text between "&token=" and "&mode=3" in the mailed link.
            string token = Regex.Match(mail, "&token=([^&]+)&mode=3").Groups[1].Value;
            const string req = "<RestoreDownloadRequest><downloadId>{0}</downloadId><token>{1}</token><mode>{2}</mode></RestoreDownloadRequest>";
            // The same download id and mode pass only with the mailed token.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/DownLoad/isValidURL", string.Format(req, downloadId, token, 3)));
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/DownLoad/isValidURL", string.Format(req, downloadId, "not-the-token", 3)));
        }

        /// <summary>
        /// A review set's items are batch-submitted into a single download.
        /// </summary>
        [Fact]
        public void BatchSubmissionPutsTheItemsOfAReviewSetIntoOneDownload()
        {
            // The items come with their container, a restoreType, a description and a second
            // container renamed to downloadContainer.
            string resp = TestHost.Post("/RestoreAll/BatchSubmission", "<RestoreBatchRequest>" + Items("restoreItems", "r3-a.txt", "r3-b.txt") + NewContainer(3)
                + "<restoreType>2</restoreType><downLoadDesc>r3-zip</downLoadDesc>" + NewContainer(4).Replace("container>", "downloadContainer>") + "<eContext>Review_Set</eContext></RestoreBatchRequest>");
            string downloadId = Tag(resp, "downLoadId");
            Assert.Equal("r3-zip", WebDbStore.Value("download", "Description", "DownLoadID", downloadId));
            Assert.Equal(2, WebDbStore.Select("downloadItem", "downloadId", downloadId).Count);
            // As with addDownLoadItems, the download's RestoreJobID is the reply's searchId.
            Assert.Equal(Tag(resp, "searchId"), WebDbStore.Value("download", "RestoreJobID", "DownLoadID", downloadId));
            // A search's items without a review set go to the user's default one (not indexed there) and get a search.
            WebDbStore.Upsert("setting", new object[] { "name", "DisableAddToIndexForPowerRestores" }, "value", "true");
            // The Search context has no container, so the items go to the user's default set.
            string search = "<RestoreBatchRequest>" + Items("restoreItems", "r3-c.txt") + "<eContext>Search</eContext></RestoreBatchRequest>";
            try { resp = TestHost.Post("/RestoreAll/BatchSubmission", search); }
            finally { WebDbStore.Upsert("setting", new object[] { "name", "DisableAddToIndexForPowerRestores" }, "value", "false"); }
            Assert.Matches("<searchId>[1-9]", resp);
            // The Review_Set context with an empty userInfo is refused with this message.
            Assert.Contains("User Details is not provided", TestHost.Post("/RestoreAll/restoreAll", "<RestoreBatchRequest><request><eContext>Review_Set</eContext><userInfo /></request></RestoreBatchRequest>"));
        }

        /// <summary>
        /// restoreAll reads a set's documents from the index and submits them as one restore.
        /// </summary>
        [Fact]
        public void RestoreAllOfAReviewSetIsHandedToTheBulkRestoreRequest()
        {
            ContainersJobsTests.ReviewSetCloud();
            // Documents are indexed under this container's id in core "rscore" plus that id.
            string set = NewContainer(3), id = Tag(set, "containerId");
            foreach (string doc in new[] { "a", "b" })
            {
                // Indexes one document per letter. CONTENTID is "d-r3-" plus the id and letter,
                // the offsets are 0 for "a" and 64 for "b", and both use aFileId 311 on commcell
                // 2.
                com.pelvevel.biz.host.Program.IndexServer.GetCore("rscore" + id, true).Add(new Newtonsoft.Json.Linq.JObject { ["id"] = "r3-" + id + doc, ["CONTAINER_ID"] = id, ["contid"] = id,
                    ["CONTENTID"] = "d-r3-" + id + doc, ["FILE_NAME"] = doc + ".txt", ["CI_URL"] = "/data/r3-" + doc + ".txt", ["AFILEID"] = "311", ["AFILEOFFSET"] = doc == "a" ? "0" : "64", ["COMMCELLNO"] = "2", ["APPID"] = "11" });
            }
            // An empty errList means no document failed to be submitted.
            Assert.Equal("<StartPowerRestoreResp><errList /></StartPowerRestoreResp>", TestHost.Post("/RestoreAll/restoreAll", "<RestoreBatchRequest><request><container><containerGuid>" + Tag(set, "containerGuid")
                + "</containerGuid></container><restoreType>1</restoreType><eContext>Export_Set</eContext><userInfo><userGuid>" + AdminGuid + "</userGuid></userInfo></request></RestoreBatchRequest>"));
            // Scans every task, skipping null itemsXml, and takes the last one holding document
            // a's content id.
            string items = WebDbStore.Select("task").Select(t => WebDbStore.Str(t, "itemsXml")).Last(x => x != null && x.Contains("d-r3-" + id + "a"));
            // Document b sits in the same task, so both indexed documents went into one job.
            Assert.Contains("d-r3-" + id + "b", items);
            // A container with an empty userInfo is refused with code 1006.
            Assert.Contains("<errorCode>1006</errorCode>", TestHost.Post("/RestoreAll/restoreAll", "<RestoreBatchRequest><request>" + set + "<userInfo /></request></RestoreBatchRequest>"));
        }

        /// <summary>
        /// Restoring a legal-hold set creates a new review set and a download in one job.
        /// </summary>
        [Fact]
        public void LegalHoldRestoreGoesToANewReviewSetAndADownload()
        {
            // A unique name lets the new destination container be found afterwards by name.
            string name = "r4-" + System.Guid.NewGuid().ToString("N");
            // The source container carries legalHold backupsetId 21. The destination is given only
            // by name, and the download container and file name are also given.
            string resp = TestHost.Post("/Restore/restoreByReviewSetID", "<RestoreByReviewSetIDReq><userGuid>" + AdminGuid + "</userGuid>"
                + NewContainer(9).Replace("</container>", "<legalHold><backupsetId>21</backupsetId></legalHold></container>") + "<destContainer><containerName>" + name
                + "</containerName></destContainer>" + NewContainer(4).Replace("container>", "downloadContainer>") + "<downloadFileName>" + name + ".zip</downloadFileName><restoreType>2</restoreType></RestoreByReviewSetIDReq>");
            // The job's task itemsXml holds the whole request as the job saw it.
            string job = WebDbStore.Value("task", "itemsXml", "taskId", WebDbStore.Value("job", "taskId", "job_id", Tag(resp, "jobId")));
            Assert.Contains("<backupsetId>21</backupsetId>", job);
            // The container created under the chosen name appears in the job, its containerGuid
            // given as the containerId text.
            Assert.Contains("<containerId>" + WebDbStore.Value("container", "containerGuid", "containerName", name) + "</containerId>", job);
            // The download named in the job is described by the requested file name.
            Assert.Equal(name + ".zip", WebDbStore.Value("download", "Description", "DownLoadID", Tag(job, "downloadId")));
            // A restoreType of -1 is refused with code 9505.
            Assert.Contains("<errorCode>9505</errorCode>", TestHost.Post("/Restore/restoreByReviewSetID", "<RestoreByReviewSetIDReq><userGuid>" + AdminGuid + "</userGuid>"
                + NewContainer(9) + "<restoreType>-1</restoreType></RestoreByReviewSetIDReq>"));
        }

        /// <summary>
        /// A compliance download is submitted, completed, mailed, retried and, when files are
        /// ready, zipped without a job.
        /// </summary>
        [Fact]
        public void ComplianceDownloadSubmitsARestoreRetriesItAndMailsItsLinkWhenDone()
        {
            // Shared request body: the container XML is renamed to originatingContainer and
            // destContainer, and options carry the downloadLink that the mail must contain.
            string data = "<complianceData><downLoadDesc>r5-zip</downLoadDesc><restoreType>2</restoreType><mode>COMPLIANCE</mode>" + NewContainer(3).Replace("container>", "originatingContainer>")
                + NewContainer(4).Replace("container>", "destContainer>") + "<options><downloadLink>dl/r5</downloadLink></options></complianceData>";
            string resp = TestHost.Post("/ComplianceDownloadManager/Download", "<RestoreManagerRequest><request>" + data + Items("listOfItems", "r5-a.txt", "r5-b.txt") + "</request></RestoreManagerRequest>");
            string downloadId = Tag(resp, "downloadId"), jobId = Tag(resp, "jobId");
            // Unlike addDownLoadItems, this route stores the restore jobId itself as the
            // download's RestoreJobID.
            Assert.Equal(jobId, WebDbStore.Value("download", "RestoreJobID", "DownLoadID", downloadId));
            Assert.Equal("<GenericResp><errorCode>0</errorCode></GenericResp>", TestHost.Post("/DownloadManager/OnDownloadJobComplete", "<RestoreManagerRequest><callback><jobId>" + jobId + "</jobId></callback></RestoreManagerRequest>"));
            // The mailed link contains the downloadLink after "//".
            Assert.Contains(System.IO.Directory.GetFiles(DM2WebLib.dmConf.GetFolderSetting("MailFolder", "Mail")), f => System.IO.File.ReadAllText(f).Contains("//dl/r5"));
            // After the callback the status reads Completed, a different spelling from the
            // CV_JOB_STATUS_COMPLETED that the live-data download reports.
            Assert.Equal("<EJobStatus>Completed</EJobStatus>", Status(downloadId));

            string retried = TestHost.Post("/ComplianceDownloadManager/RetryDownload", "<RestoreManagerRequest><downloadId>" + downloadId + "</downloadId></RestoreManagerRequest>");
            // A retry submits a new job with a higher id than the first.
            Assert.True(int.Parse(Tag(retried, "jobId")) > int.Parse(jobId), retried);
            // The retry's download gets the same two items again.
            Assert.Equal(2, WebDbStore.Select("downloadItem", "downloadId", Tag(retried, "downloadId")).Count);
            Assert.Contains("Cannot find download id", TestHost.Post("/ComplianceDownloadManager/RetryDownload", "<RestoreManagerRequest><downloadId>no-such-download</downloadId></RestoreManagerRequest>"));

            // Items of status 4 whose files exist are zipped at once; the zip program's own completion call mails the link with the admin's address.
            string memo = System.IO.Path.GetTempFileName(), mail = null, mails = DM2WebLib.dmConf.GetFolderSetting("MailFolder", "Mail");
            System.IO.File.WriteAllText(memo, "r5 memo");
            // Replace swaps the item's filePath for the memo path and appends restoreStatus 4 and
            // a destinationPath, marking the item as already restored.
            string ready = Items("listOfItems", "r5-c.txt").Replace("/data/r5-c.txt</filePath>", memo
                + "</filePath><restoreStatus>4</restoreStatus><metaData><destinationPath>" + memo + "</destinationPath></metaData>");
            // A distinct link, dl/r5-ready, keeps this mail apart from the earlier one.
            resp = TestHost.Post("/ComplianceDownloadManager/Download", "<RestoreManagerRequest><request>" + data.Replace("dl/r5", "dl/r5-ready") + ready
                + "</request></RestoreManagerRequest>");
            // jobId 0 means no restore job was submitted for already-restored items.
            Assert.Equal("0", Tag(resp, "jobId"));
            // Polls the mail folder up to 100 times. The sleep sits in the loop's iterator, so it
            // runs only after a failed check.
            for (int i = 0; i < 100 && mail == null; i++, System.Threading.Thread.Sleep(100))
                mail = System.IO.Directory.GetFiles(mails).Select(System.IO.File.ReadAllText).FirstOrDefault(m => m.Contains("//dl/r5-ready"));
            Assert.Contains("Subject: Template 10", mail);
            Assert.Contains("ADMINISTRATOR_EMAIL: admin@example.com", mail);
        }

        // Live files of a datasource whose included directory is a fresh folder.
        private static string LiveItems(out string folder, params string[] names)
        {
            // The datasource id is the next datasourceProp id offset by 60000. The property row
            // below gives that datasource the fresh folder as its included directory.
            int ds = 60000 + WebDbStore.NewId("datasourceProp", "id");
            // A fresh folder with a "sub" directory per call keeps files from separate calls
            // apart.
            folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-live-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "sub"));
            WebDbStore.Insert("datasourceProp", "datasourceId", ds, "name", "includedirectoriespath", "value", folder);
            string items = "";
            for (int i = 0; i < names.Length; i++)
            {
                // The first name goes at the folder root and the rest go under "sub". Path.Combine
                // drops the empty part, so (a, b) gives folder/a and folder/sub/b.
                string path = System.IO.Path.Combine(folder, i == 0 ? "" : "sub", names[i]);
                System.IO.File.WriteAllText(path, "content of " + names[i]);
                // Items use aFileId 800+i and carry the datasource id, so the server can match
                // them to the included directory.
                items += "<GResultItem><aFileId>" + (800 + i) + "</aFileId><appType>33</appType><dataSourceId>" + ds + "</dataSourceId><commcellNo>2</commcellNo><documentId>" + names[i]
                    + "</documentId><fileName>" + names[i] + "</fileName><filePath>" + path + "</filePath></GResultItem>";
            }
            return "<listOfItems><resultItem>" + items + "</resultItem></listOfItems>";
        }

        /// <summary>
        /// Live files are zipped into a download, fetched, and deleted through their datasource.
        /// </summary>
        [Fact]
        public void LiveDataDownloadZipsTheFilesAndDeleteRemovesThem()
        {
            // Random file names keep the zip entries unique across runs.
            string a = "r6-" + System.Guid.NewGuid().ToString("N") + ".txt", b = "r6-" + System.Guid.NewGuid().ToString("N") + ".txt";
            string resp = TestHost.Post("/OnlineDataDownloadManager/Download", "<RestoreManagerRequest><request><userguid>" + AdminGuid + "</userguid>" + LiveItems(out string folder, a, b) + "</request></RestoreManagerRequest>");
            Assert.Contains("Restore to Zip started successfully", resp);
            string downloadId = Tag(resp, "downloadId"), status = null;
            // Reads the download's zip for this user, indexed by entry name, with each entry's
            // text checked below.
            var zip = TestHost.Zip(AdminGuid, downloadId);
            foreach (string name in new[] { a, b })
                Assert.Equal("content of " + name, zip[name]);
            // Polls the status up to 100 times until the zip job reports completed.
            for (int i = 0; i < 100 && status != "<EJobStatus>CV_JOB_STATUS_COMPLETED</EJobStatus>"; i++, System.Threading.Thread.Sleep(100))
                status = Status(downloadId);
            Assert.Equal("<EJobStatus>CV_JOB_STATUS_COMPLETED</EJobStatus>", status);
            // A PlainXMLDownload request names the download through CommonDataItem id 3.
            string fetched = TestHost.Post("/GetCIFile/getDownloadFile", "<OpenFileReq><fileParams><CommonDataItem><id>8</id><name>PlainXMLDownload</name>"
                + "</CommonDataItem><CommonDataItem><id>3</id><name>" + downloadId + "</name></CommonDataItem></fileParams></OpenFileReq>");
            // The zip lies under the restore folder, in a folder named by the user GUID, as the
            // download id plus ".zip".
            byte[] bytes = System.IO.File.ReadAllBytes(DM2WebLib.dmConf.getRestoreFolderPath() + "\\" + AdminGuid + "\\" + downloadId + ".zip");
            Assert.Contains("<data>" + System.Convert.ToBase64String(bytes) + "</data>", fetched);

            // Deletes the files of a second live datasource. The reply lists the deleted paths,
            // including the one under "sub".
            string deleted = TestHost.Post("/OnlineDataDownloadManager/TriggerDeleteOnlineData", "<RestoreManagerRequest><request>" + LiveItems(out string other, "r6-x.txt", "r6-y.txt") + "</request></RestoreManagerRequest>");
            Assert.Contains(System.IO.Path.Combine(other, "sub", "r6-y.txt"), deleted);
            // All files are gone from every subfolder, though the folders themselves may remain.
            Assert.Empty(System.IO.Directory.GetFiles(other, "*", System.IO.SearchOption.AllDirectories));
            // Prefixing the datasource id with 9 names a datasource with no stored properties, so
            // the lookup fails.
            Assert.Contains("Failed to retrieve datasource information", TestHost.Post("/OnlineDataDownloadManager/TriggerDeleteOnlineData",
                "<RestoreManagerRequest><request>" + LiveItems(out string third, "r6-z.txt").Replace("<dataSourceId>", "<dataSourceId>9") + "</request></RestoreManagerRequest>"));
        }

        /// <summary>
        /// A mailbox restore is submitted for email items and its job records the mail documents.
        /// </summary>
        [Fact]
        public void EmailToXmlDownloadLaunchesTheMailboxRestoreAsTheSubmittedJob()
        {
            // Template: {0} gives the aFileId, offset and document number, and {1} gives the
            // appId. Each item names mailbox owner MBX-R7.
            string mail = "<GResultItem><aFileId>{0}</aFileId><aFileOffset>{0}</aFileOffset><appId>{1}</appId><appType>137</appType><commcellNo>2</commcellNo><documentId>r7-mail-{0}</documentId>"
                + "<fileName>m{0}</fileName><appSpecific><eMail><owner>MBX-R7</owner><smtpFrom>a@example.com</smtpFrom></eMail></appSpecific></GResultItem>";
            string resp = TestHost.Post("/EmailXMLDownloadManager/Download", "<RestoreManagerRequest><request><userguid>" + AdminGuid + "</userguid><listOfItems><resultItem>"
                + string.Format(mail, 971, 11) + string.Format(mail, 972, 11) + "</resultItem></listOfItems></request></RestoreManagerRequest>");
            string jobId = Tag(resp, "jobId");
            Assert.Equal(2, WebDbStore.Select("downloadItem", "downloadId", Tag(resp, "downloadId")).Count);
            string task = WebDbStore.Value("task", "xml", "taskId", WebDbStore.Value("job", "taskId", "job_id", jobId));
            Assert.Contains("r7-mail-971", task);
            Assert.Contains("r7-mail-972", task);
            // The owner from the items' eMail details reaches the task XML.
            Assert.Contains("MBX-R7", task);
            // An item with appId 0 leaves no subclient to restore from.
            Assert.Contains("no valid subclient ids", TestHost.Post("/EmailXMLDownloadManager/Download", "<RestoreManagerRequest><request><userguid>" + AdminGuid + "</userguid><listOfItems><resultItem>"
                + string.Format(mail, 973, 0) + "</resultItem></listOfItems></request></RestoreManagerRequest>"));
        }

        /// <summary>
        /// Recall requests record a scheduled restore and end at the recall service.
        /// </summary>
        [Fact]
        public void SingleItemRecallIsRecordedAndStopsAtTheRecallService()
        {
            // Template: {0} is the first CommonDataItem id and {1} is the CommCellNumber in the
            // recall URL. The '&' characters are escaped as &amp; because the URL sits in XML
            // text.
            const string url = "<OpenFileReq><appTypeId>33</appTypeId><fileParams><CommonDataItem><id>{0}</id><name>cvrecall://ma/item?CommCellNumber={1}&amp;AFileNumber=9081&amp;AFileOffset=64&amp;ItemName=r8.txt&amp;AppId=11</name></CommonDataItem>"
                + "<CommonDataItem><id>2</id><name>r8-doc</name></CommonDataItem></fileParams><userInformation><userGuid>" + AdminGuid + "</userGuid></userInformation></OpenFileReq>";
            // The recall service reports no item, but the recall is still recorded first.
            Assert.Contains("The archive holds no item", TestHost.Post("/Restore/RetrieveIem", string.Format(url, 17, 2)));
            // The resultSetItem row for aFile 9081 and document r8-doc is left in the
            // restore-scheduled status.
            Assert.Equal(((int)EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED).ToString(), WebDbStore.Value("resultSetItem", "RESTORE_STATUS", "AFileId", "9081", "documentId", "r8-doc"));
            // Commcell 0 with aFile 0 fails the input check.
            Assert.Contains("Invalid input params", TestHost.Post("/Restore/RetrieveIem", string.Format(url, 17, 0).Replace("AFileNumber=9081", "AFileNumber=0")));
            // RestoreItem with item id 9 is refused with code 1004.
            Assert.Contains("<errorCode>1004</errorCode>", TestHost.Post("/Restore/RestoreItem", string.Format(url, 9, 2)));

            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-nfs-" + System.Guid.NewGuid().ToString("N"));
            System.IO.File.WriteAllText(file, "nfs item");
            const string nfs = "<RestoreNFSItemRequest><subClientName>default</subClientName><appId>11</appId><documentId>r8-nfs</documentId><fileName>{0}</fileName><length>8</length></RestoreNFSItemRequest>";
            // Returns the file's bytes as base64, read from the path given in fileName.
            Assert.Equal("<base64Binary>" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("nfs item")) + "</base64Binary>", TestHost.Post("/RetrieveItemFromNFSStore/StartRetrieve", string.Format(nfs, file)));
            // Send is used instead of Post to see the HTTP status, which is 500 for a file that
            // does not exist.
            Assert.Equal(HttpStatusCode.InternalServerError, TestHost.Send("/RetrieveItemFromNFSStore/StartRetrieve", TestHost.Admin, string.Format(nfs, file + ".gone")).StatusCode);
        }

        [Fact]
        public void RecallThroughTheApiKeepsTheFileInItsFolder()
        {
            // A fresh folder, so the file-existence checks below see only this test's output.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-recall-" + System.Guid.NewGuid().ToString("N"));
            var req = new com.pelvevel.biz.search.RetrieveReq { ArchiveFileID = 6102, ArchiveFileOffset = 0, CommcellNumber = 1,
                UserGuid = AdminGuid, DestinationPath = System.IO.Path.Combine(folder, "r8-doc"), FileName = "r8-recalled.txt" };
            // The recalled file lands at DestinationPath joined with FileName.
            string recalled = com.pelvevel.biz.restore.RetrieveItemThroughAPI.Retrieve(req).DownloadPath;
            Assert.Equal(System.IO.Path.Combine(folder, "r8-doc", "r8-recalled.txt"), recalled);
            Assert.True(System.IO.File.Exists(recalled));
            req.FileName = "../r8-escaped.txt";
            // A FileName that climbs out of the destination makes Retrieve throw, and no file is
            // written beside the folder.
            Assert.Throws<System.InvalidOperationException>(() => com.pelvevel.biz.restore.RetrieveItemThroughAPI.Retrieve(req));
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(folder, "r8-escaped.txt")));
        }

        // A job of a task whose restore options ask for PDF conversion or not, as the task manager keeps it.
        private static string TaskJob(bool convertToPDF)
        {
            // One subtask whose restore common options carry only the convertToPDF flag.
            TMMsgMsg.CreateTaskReq task = new TMMsgMsg.CreateTaskReq { taskInfo = new TMMsgMsg.TaskInfo { subTasks = new System.Collections.Generic.List<TMMsgMsg.SubTaskInfo> { new TMMsgMsg.SubTaskInfo {
                options = new TMMsgMsg.JobOption { restoreOptions = new TMMsgMsg.RestoreOption { commonOptions = new TMMsgMsg.RestoreCommonOptions { convertToPDF = convertToPDF } } } } } } };
            string xml = DM2WebLib.XMLHelper.encode(task), error = null;
            // HandleXMLReq replaces xml with its reply through the ref parameter.
            DM2WebDB.CommServ.XMLHandler.HandleXMLReq(1, 0, 0, ref xml, ref error);
            // Takes the first element whose local name is jobIds, ignoring namespaces. First
            // throws if the reply has none.
            return System.Xml.Linq.XElement.Parse(xml).DescendantsAndSelf().First(e => e.Name.LocalName == "jobIds").Value;
        }

        /// <summary>
        /// Post-processing converts a download's items only when its job asks for PDF.
        /// </summary>
        [Fact]
        public void PostProcessConvertsTheDownloadOfAPdfJobOnly()
        {
            string jobId = TaskJob(true);
            // A GUID download id, with its own folder under temp holding the item files.
            string downloadId = System.Guid.NewGuid().ToString(), folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-pdf-" + downloadId);
            System.IO.Directory.CreateDirectory(folder);
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, name), "text " + name);
                // Rows start as not started, so post-processing counts them as pending.
                WebDbStore.Insert("downloadItem", "downloadId", downloadId, "status", (int)EDMDownloadStatus.DM_DOWNLOAD_NOT_STARTED, "filePath", System.IO.Path.Combine(folder, name), "documentId", "r9-" + name, "appId", 11);
            }
            string resp = TestHost.Post("/PostProcessDownloadImpl/PostProcess", "<PostProcessDownloadReq><downloadId>" + downloadId + "</downloadId><jobId>" + jobId + "</jobId></PostProcessDownloadReq>");
            Assert.Contains("<pendingItemsCount>2</pendingItemsCount>", resp);
            // "failed" holds the DM_DOWNLOAD_COMPLETE status value that both rows must reach.
            string failed = ((int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE).ToString();
            // Waits up to about ten seconds for the background conversion to mark both rows.
            for (int i = 0; i < 100 && WebDbStore.Select("downloadItem", "downloadId", downloadId, "status", failed).Count < 2; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(2, WebDbStore.Select("downloadItem", "downloadId", downloadId, "status", failed).Count);
            // The same download under a job without PDF conversion does not report two pending
            // items.
            Assert.DoesNotContain("pendingItemsCount>2", TestHost.Post("/PostProcessDownloadImpl/PostProcess", "<PostProcessDownloadReq><downloadId>" + downloadId + "</downloadId><jobId>"
                + TaskJob(false) + "</jobId></PostProcessDownloadReq>"));
            // A request without a downloadId is refused.
            Assert.Contains("invalid download Id", TestHost.Post("/PostProcessDownloadImpl/PostProcess", "<PostProcessDownloadReq><jobId>" + jobId + "</jobId></PostProcessDownloadReq>"));
        }

        [Fact]
        public void APreparedDownloadIsDeliveredInChunksOrAsAStreamOnceAndViewedAsEdrm()
        {
            // The download's own add puts the items into the default review set (their rows give the EDRM documents their ids).
            string downloadId = Tag(TestHost.Post("/DownLoad/addDownLoadItems", "<RestoreDownloadRequest><request>" + NewContainer(4) + "<downLoadDesc>r10-report</downLoadDesc><restoreType>2</restoreType>"
                + "<insertPoerRstReq><userguid>" + AdminGuid + "</userguid>" + Items("listOfItems", "r10-a.txt", "r10-b.txt") + "</insertPoerRstReq></request></RestoreDownloadRequest>"), "downLoadId");
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-" + downloadId + ".xml");
            System.IO.File.WriteAllText(file, "<export>r10</export>");
            // The zip program leaves the download's file at its destination.
            WebDbStore.Update("download", new object[] { "DownLoadID", downloadId }, "DestinationPath", file);
            // Template: {0} is the download id and {1} holds any extra CommonDataItems.
            const string req = "<OpenFileReq><fileParams><CommonDataItem><id>8</id><name>PlainXMLDownload</name></CommonDataItem><CommonDataItem><id>3</id><name>{0}</name></CommonDataItem>{1}</fileParams></OpenFileReq>";
            // Without a Stream item the file comes back inline in one data chunk.
            string chunk = TestHost.Post("/GetCIFile/getDownloadFile", string.Format(req, downloadId, ""));
            Assert.True(chunk.Contains("<data>" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<export>r10</export>")) + "</data>"), chunk);
            // The file name is built from the download description plus the file's extension.
            Assert.True(chunk.Contains("<fileName>r10-report.xml</fileName>"), chunk);

            // With a Stream item the reply holds only a requestId, to be redeemed through
            // getFileStream.
            string requestId = Tag(TestHost.Post("/GetCIFile/getDownloadFile", string.Format(req, downloadId, "<CommonDataItem><id>0</id><name>Stream</name></CommonDataItem>")), "requestId");
            const string stream = "<RestoreFileRequest><id>{0}</id></RestoreFileRequest>";
            Assert.Equal("<base64Binary>" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<export>r10</export>")) + "</base64Binary>", TestHost.Post("/GetCIFile/getFileStream", string.Format(stream, requestId)));
            // A second redeem of the same requestId does not return the content again, so each
            // stream is handed out once.
            Assert.DoesNotContain("base64Binary>PGV4", TestHost.Post("/GetCIFile/getFileStream", string.Format(stream, requestId)));
            Assert.Contains("Database has no values", TestHost.Post("/GetCIFile/getDownloadFile", string.Format(req, "no-such-download", "")));
            // A stream download reads a file of the restore folder only.
            const string streamed = "<OpenFileReq><fileParams><CommonDataItem><id>8</id><name>StreamDownload</name></CommonDataItem>"
                + "<CommonDataItem><id>16</id><name>{0}</name></CommonDataItem></fileParams></OpenFileReq>";
            // A copy inside the restore folder is the only path the stream download accepts.
            string prepared = System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), "rj-" + downloadId + ".xml");
            System.IO.File.Copy(file, prepared);
            string inside = TestHost.Post("/GetCIFile/getDownloadFile", string.Format(streamed, prepared));
            Assert.Contains("<data>" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<export>r10</export>")) + "</data>", inside);
            string outside = TestHost.Post("/GetCIFile/getDownloadFile", string.Format(streamed, file));
            // The same file outside the restore folder is refused, and no data comes back.
            Assert.Contains("Invalid sourcePath", outside);
            Assert.DoesNotContain("<data>", outside);
            // The viewer returns the URL of page 0, built from the prefix and the description as
            // r10-report_0.xml.
            Assert.EndsWith("/r10-report_0.xml</string>", TestHost.Post("/GetCIFile/viewEDRMXml", "<RestoreFileRequest><downloadId>" + downloadId + "</downloadId><userInfo><userGuid>" + AdminGuid
                + "</userGuid><userName>admin</userName></userInfo><pageSize>10</pageSize><prefix>http://x/</prefix></RestoreFileRequest>"));
            // The page is written under WebServerFiles for the user in the restore folder. Single
            // requires exactly one match across its subfolders.
            string page = System.IO.Directory.GetFiles(System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), "WebServerFiles", AdminGuid), "r10-report_0.xml", System.IO.SearchOption.AllDirectories).Single();
            string items = System.IO.File.ReadAllText(page);
            Assert.Contains("<Document DocID=\"r10-a.txt\"", items);
            Assert.Contains("<Document DocID=\"r10-b.txt\"", items);
            // The archive file identifiers are the aFileIds that Items gave the two documents, 700
            // and 701.
            Assert.Contains("ArchiveFileIdentifier=\"700\"", items);
            Assert.Contains("ArchiveFileIdentifier=\"701\"", items);
            // External file paths are the items' "/data/" paths.
            Assert.Contains("<ExternalFile FilePath=\"/data/r10-a.txt\"", items);
            Assert.Contains("<ExternalFile FilePath=\"/data/r10-b.txt\"", items);
        }

        /// <summary>
        /// A package delete by package id and by mapping id removes matching documents from the
        /// index.
        /// </summary>
        [Fact]
        public void PackageDeleteRemovesThePackagesFromTheDownloadCenterIndex()
        {
            // A fresh core per run. The index URL is built from the IndexServerPort setting.
            string core = "dcpkg" + System.Guid.NewGuid().ToString("N"), index = "http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "") + "/solr";
            using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
            {
                // Posts three package documents with commit=true so the delete sees them.
                // EnsureSuccessStatusCode throws on any non-success status.
                http.PostAsync(index + "/" + core + "/update?commit=true", new System.Net.Http.StringContent("[{\"id\":\"a\",\"packageid\":\"801\",\"packageplatformmappingid\":\"8011\"},"
                    + "{\"id\":\"b\",\"packageid\":\"802\",\"packageplatformmappingid\":\"8021\"},{\"id\":\"c\",\"packageid\":\"803\",\"packageplatformmappingid\":\"8031\"}]",
                    System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
                // Package 801 is deleted by its package id and 802 by its mapping id 8021, with
                // softDelete false.
                Assert.Equal("<boolean>true</boolean>", TestHost.Post("/SolrPackageImporterWebServer/executeSP", "<RestorePackageRequest><host><URL>" + index + "</URL><Context>" + core
                    + "</Context></host><opType>Delete</opType><packageIDs>801</packageIDs><pkgPlatformMapIDs>8021</pkgPlatformMapIDs><softDelete>false</softDelete></RestorePackageRequest>"));
                // Only package 803, named in neither list, must remain.
                string left = http.GetStringAsync(index + "/" + core + "/select?q=*:*&wt=json").Result;
                Assert.Contains("\"803\"", left);
                Assert.DoesNotContain("\"801\"", left);
                Assert.DoesNotContain("\"802\"", left);
            }
        }

        /// <summary>
        /// A package's readme is previewed and its file downloaded, and the download is audited.
        /// </summary>
        [Fact]
        public void APackageIsDownloadedByItsCallerAndItsReadmePreviewed()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rj-readme-" + System.Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(file, "read me first");
            // The repository's networkPath is the temp folder, where the readme file lives.
            WebDbStore.Insert("dcRepository", "repositoryId", 8100, "clientId", 5, "serverType", 0, "networkPath", System.IO.Path.GetTempPath());
            WebDbStore.Insert("dcPackage", "PackageId", 8101, "PlatformId", 1, "PkgPlatformMappingId", 81011, "readMeLocation", file, "readmeRepositoryId", 8100, "publishTime", 0, "location", file, "repositoryId", 8100);
            // Package 8102 has no readme location, so its preview fails below.
            WebDbStore.Insert("dcPackage", "PackageId", 8102, "PlatformId", 1, "PkgPlatformMappingId", 81021, "publishTime", 0);
            const string req = "<RestorePackageRequest><packageId>{0}</packageId><platformId>1</platformId></RestorePackageRequest>";
            Assert.Contains("read me first", TestHost.Post("/PackageReadmePreview/GetReadmePreviewAndIndex", string.Format(req, 8101)));
            // A DownloadCenter request names the package through CommonDataItem id 3 and the
            // platform through id 12.
            Assert.Contains("<data>" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("read me first")) + "</data>", TestHost.Post("/GetCIFile/getDownloadFile", "<OpenFileReq><fileParams>"
                + "<CommonDataItem><id>8</id><name>DownloadCenter</name></CommonDataItem><CommonDataItem><id>3</id><name>8101</name></CommonDataItem><CommonDataItem><id>12</id><name>1</name></CommonDataItem></fileParams></OpenFileReq>"));
            // G17: the download from the management server's repository is audited into the download center's audit data source.
            string audit = "";
            // Finds the audit core by resolving the DownloadCenterAuditDatasourceId global
            // parameter to a datasource's actual_core_name. A failed request counts as "" so
            // polling continues.
            for (int i = 0; i < 100 && !audit.Contains("\"PackageId\":8101"); i++, System.Threading.Thread.Sleep(100))
                audit = new System.Net.Http.HttpClient().GetStringAsync(com.pelvevel.biz.host.Program.IndexServer.BaseUrl + "/" + WebDbStore.Value("datasource", "actual_core_name", "ci_id",
                    WebDbStore.Value("globalParam", "value", "name", "DownloadCenterAuditDatasourceId")) + "/select?q=PackageId:8101&wt=json").ContinueWith(t => t.IsFaulted ? "" : t.Result).Result;
            Assert.Contains("\"LoggedInUser\":\"admin\"", audit);
            // A package without a readme gives 11566, and an unknown package gives 10082.
            Assert.Contains("<errCode>11566</errCode>", TestHost.Post("/PackageReadmePreview/GetReadmePreviewAndIndex", string.Format(req, 8102)));
            Assert.Contains("<errCode>10082</errCode>", TestHost.Post("/PackageReadmePreview/GetReadmePreviewAndIndex", string.Format(req, 8199)));
        }

        [Fact]
        public void DownloadKeepsOnlyTheItemsItsRestoreTypeTakes()
        {
            string set = NewContainer(4);
            // Template: {0} is the container, {1} the restoreType and {2} the item list.
            const string req = "<RestoreDownloadRequest><request>{0}<restoreType>{1}</restoreType><insertPoerRstReq><userguid>" + AdminGuid + "</userguid>{2}</insertPoerRstReq></request></RestoreDownloadRequest>";
            // Two ordinary items under restoreType 3 are refused with 9512, and under restoreType
            // 1 with 9511.
            Assert.Contains("<errorCode>9512</errorCode>", TestHost.Post("/DownLoad/addDownLoadItems", string.Format(req, set, 3, Items("listOfItems", "rt-a.txt", "rt-b.txt"))));
            Assert.Contains("<errorCode>9511</errorCode>", TestHost.Post("/DownLoad/addDownLoadItems", string.Format(req, set, 1, Items("listOfItems", "rt-c.txt", "rt-d.txt"))));
            // Both items are switched to appType 137.
            string mails = Items("listOfItems", "rt-e.msg", "rt-f.nsf").Replace("<appType>33</appType>", "<appType>137</appType>");
            int at = mails.LastIndexOf("<appType>137</appType>");
            // Only the last appType 137, the second item's, is replaced with appType 90 and
            // dataType 5, so the list mixes two kinds of items.
            mails = mails.Substring(0, at) + "<appType>90</appType><dataType>5</dataType>" + mails.Substring(at + "<appType>137</appType>".Length);
            // This mixed list under restoreType 4 is refused with code 9516.
            Assert.Contains("<errorCode>9516</errorCode>", TestHost.Post("/DownLoad/addDownLoadItems", string.Format(req, set, 4, mails)));
        }
    }
}
