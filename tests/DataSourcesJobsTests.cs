/*
 * Drives the data-source routes of the host end to end. Each test posts an XML body through
 * TestHost and checks the reply text. Where a route should change state, the test then reads the
 * WebDbStore tables or the cores of Program.IndexServer directly. The Ds, Job and Create helpers
 * build the wrapped request bodies; Create also sets up the core and the collection row that a
 * create request names by core id. All tests share the static Program.IndexServer and WebDbStore
 * inside one xUnit collection, so each test keeps to its own core ids (7101 and up) and names to
 * stay apart from the others. Most checks are substring matches on serialized replies, so element
 * names, casing and order in the expected fragments must match exactly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using com.pelvevel.biz.host;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The data-source jobs (D1 to D12 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class DataSourcesJobsTests
    {
        /// <summary>
        /// Wraps raw field XML in a DataSourcesRequest root and posts it to
        /// /DatasourceHandler/{path}, returning the reply body as text. The fields are joined
        /// unescaped, so callers must write '&amp;' as '&amp;amp;' themselves, as the R&amp;D cases
        /// further down do.
        /// </summary>
        private static string Ds(string path, string fields)
        {
            return TestHost.Post("/DatasourceHandler/" + path, "<DataSourcesRequest>" + fields + "</DataSourcesRequest>");
        }

        /// <summary>
        /// Creates a data source on a fresh core and returns its id. It makes the core
        /// core_{coreId}, inserts a collection row for it on cloud 1, then posts a
        /// CreateDataSourceReq whose ciserver cloudID 1 matches that row. For example, Create(7101,
        /// ...) uses core_7101. If the reply carries no datasourceId element, the regex group is
        /// empty and int.Parse throws, so the calling test fails during setup rather than at a
        /// later assertion.
        /// </summary>
        private static int Create(int coreId, string name, string type, string properties)
        {
            // Passing true makes the core if it is absent. Later checks pass false only to look a
            // core up, and expect null once it has been dropped.
            Program.IndexServer.GetCore("core_" + coreId, true);
            WebDbStore.Insert("collection", "coreId", coreId, "coreName", "core_" + coreId, "actualCoreName", "core_" + coreId, "cloudId", "1", "clientId", "3");
            string created = TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>" + coreId + "</coreId><dataSource><datasourceName>" + name
                + "</datasourceName><datasourceType>" + type + "</datasourceType><properties>" + properties + "</properties></dataSource><collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>");
            // Takes the first datasourceId element in the reply; only its digits are captured.
            return int.Parse(Regex.Match(created, "<datasourceId>(\\d+)</datasourceId>").Groups[1].Value);
        }

        /// <summary>
        /// Builds one SEProperty element. The same text serves as request input and as the expected
        /// fragment in replies, so a reply must serialize a property exactly this way for Contains
        /// to match.
        /// </summary>
        private static string Prop(string name, string value)
        {
            return "<SEProperty><propertyName>" + name + "</propertyName><propertyValue>" + value + "</propertyValue></SEProperty>";
        }

        /// <summary>
        /// Covers creation, the four read routes and forced deletion, using a second data source to
        /// prove that each route touches only the id it was given.
        /// </summary>
        [Fact]
        public void CreatedDataSourceIsReadBackAndDeleted()
        {
            int id = Create(7101, "ledger-a", "SEDS_DATABASE", Prop("owner", "alice"));
            int other = Create(7102, "ledger-b", "SEDS_DATABASE", Prop("owner", "bob"));
            // The index server's record for a new source carries operationtype CREATE and the core
            // name it was created on.
            Assert.Equal("CREATE", (string)Program.IndexServer.SeaDataSource(id)["operationtype"]);
            Assert.Equal("core_7101", (string)Program.IndexServer.SeaDataSource(id)["corename"]);

            string read = Ds("GetDataSources", "<datasourceId>" + id + "</datasourceId>");
            Assert.Contains("<datasourceName>ledger-a</datasourceName>", read);
            Assert.Contains(Prop("owner", "alice"), read);
            // Reading by one id must not leak the other source created just before.
            Assert.DoesNotContain("ledger-b", read);
            // GetDataSourceInfo spells the element dataSourceName, with a capital S, unlike
            // GetDataSources, so the expected fragment differs.
            Assert.Contains("<dataSourceName>ledger-b</dataSourceName>", Ds("GetDataSourceInfo", "<datasourceId>" + other + "</datasourceId>"));
            // GetDataSourceId answers a bare int element, compared whole with Equal.
            Assert.Equal("<int>" + other + "</int>", Ds("GetDataSourceId", "<datasourceName>ledger-b</datasourceName>"));
            Assert.Equal("<string>bob</string>", Ds("GetDataSourceProperty", "<datasourceId>" + other + "</datasourceId><propertyName>owner</propertyName>"));

            // A forced delete reports errorCode 0. The next checks show it removes the
            // index-server record, drops the core, and empties the read by id.
            Assert.Contains("<errorCode>0</errorCode>", Ds("DeleteDatasource", "<datasourceId>" + id + "</datasourceId><forceDelete>true</forceDelete>"));
            Assert.Null(Program.IndexServer.SeaDataSource(id));
            Assert.Null(Program.IndexServer.GetCore("core_7101", false));
            Assert.DoesNotContain("<datasourceName>", Ds("GetDataSources", "<datasourceId>" + id + "</datasourceId>"));
            // The other source survives the delete.
            Assert.Contains("ledger-b", Ds("GetDataSources", "<datasourceId>" + other + "</datasourceId>"));
            // Deleting the same id a second time must not report success again.
            Assert.DoesNotContain("<errorCode>0</errorCode>", Ds("DeleteDatasource", "<datasourceId>" + id + "</datasourceId><forceDelete>true</forceDelete>"));
        }

        /// <summary>
        /// Covers three refusals by the create route: a type of DS_NULL, an update of a datasource
        /// id with no row, and a webhook config that cannot be read.
        /// </summary>
        [Fact]
        public void CreateRejectsAMissingTypeAndAnUnknownDataSource()
        {
            string noType = TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>1</coreId><dataSource><datasourceName>x</datasourceName><datasourceType>DS_NULL</datasourceType></dataSource></CreateDataSourceReq>");
            Assert.Contains("is not valid", noType);
            // The expected text is matched verbatim, including its wording, so it must track the
            // server's message exactly.
            Assert.Contains("No rows retrieved for for input datasourceid 987654", TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><dataSource><datasourceId>987654</datasourceId><datasourceName>x</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource></CreateDataSourceReq>"));
            // A webhook config whose authProperties is no JSON object is refused, not stored with the later password left unconverted.
            Program.IndexServer.GetCore("core_7104", true);
            // Sets up core 7104 by hand instead of through Create, because Create would throw when
            // the reply has no datasourceId.
            WebDbStore.Insert("collection", "coreId", 7104, "coreName", "core_7104", "actualCoreName", "core_7104", "cloudId", "1", "clientId", "3");
            string hook = TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>7104</coreId><dataSource>"
                + "<datasourceName>hook-7104</datasourceName><datasourceType>SEDS_DATABASE</datasourceType><properties>"
                + Prop("dswebhookconfig", "[{\"url\":\"http://127.0.0.1:9/hook\",\"authProperties\":\"not json\"}]") + Prop("password", "c2Vjb25k")
                + "</properties></dataSource><collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>");
            // Neither the reply nor a name lookup may show the source. The lookup answering 0
            // shows no row was written under that name.
            Assert.DoesNotContain("<datasourceId>", hook);
            Assert.Equal("<int>0</int>", Ds("GetDataSourceId", "<datasourceName>hook-7104</datasourceName>"));
        }
        /// <summary>
        /// Sends the same create request nested in a req element of DataSourcesCreateRequest. The
        /// reply describes the new source with dataSourceName and carries no errorCode element at
        /// all.
        /// </summary>
        [Fact]
        public void CreateDataSourceWrapAnswersTheCreatedDataSource()
        {
            Program.IndexServer.GetCore("core_7103", true);
            WebDbStore.Insert("collection", "coreId", 7103, "coreName", "core_7103", "actualCoreName", "core_7103", "cloudId", "1", "clientId", "3");
            string wrapped = TestHost.Post("/DatasourceHandler/CreateDataSourceWrap", "<DataSourcesCreateRequest><req><coreId>7103</coreId><dataSource><datasourceName>ledger-w</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource>"
                + "<collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></req></DataSourcesCreateRequest>");
            Assert.Contains("<dataSourceName>ledger-w</dataSourceName>", wrapped);
            Assert.DoesNotContain("<errorCode>", wrapped);
        }

        /// <summary>
        /// Registers cloud 7250 with its own index-server row pointing at Program.IndexServer's
        /// port. A file-system source is then accepted on it, while a database source is refused.
        /// </summary>
        [Fact]
        public void ACloudModeCloudCreatesAFileSystemDataSourceAndRefusesADatabase()
        {
            // serverType 8 and the Success status are the values this cloud row needs for the rest
            // of the test; dataDirectory is a fixed path under /tmp.
            WebDbStore.Insert("cloud", "cloudId", 7250, "name", "cm7250", "pseudoClientId", 7250, "serverType", 8, "status", "e_OperationStatus_Success", "dataDirectory", "/tmp/index7250");
            WebDbStore.Insert("indexServer", "cloudId", 7250, "clientId", 7250, "clientName", "cm7250", "hostName", "127.0.0.1", "url", "http://127.0.0.1:" + Program.IndexServer.Port, "port", Program.IndexServer.Port,
                "engineType", 1, "role", "Data Analytics", "version", "11.36", "status", "e_OperationStatus_Success");
            // Runs after both rows are inserted and before any create on cloud 7250, so the
            // creates below see the new cloud.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
            // {0} fills both the datasource name and the collection name, and {1} fills the type.
            const string req = "<CreateDataSourceReq><dataSource><datasourceName>{0}</datasourceName><datasourceType>{1}</datasourceType></dataSource><collectionReq><collectionName>{0}</collectionName><ciserver><cloudID>7250</cloudID></ciserver></collectionReq></CreateDataSourceReq>";
            string created = TestHost.Post("/DatasourceHandler/CreateDatasource", string.Format(req, "fjord7250", "DS_FILE_SYSTEM"));
            Assert.Contains("<datasourceName>fjord7250</datasourceName>", created);
            // The created core is named from the type and the datasource name plus a number. For
            // fjord7250 that is DC_DS_FILE_SYSTEM_fjord7250_ followed by digits. If the reply has
            // no such element, the captured name is empty and the NotNull check fails.
            Assert.NotNull(Program.IndexServer.GetCore(Regex.Match(created, "<computedCoreName>(DC_DS_FILE_SYSTEM_fjord7250_\\d+)<").Groups[1].Value, false));
            // The same template on the same cloud, with only the type changed to SEDS_DATABASE.
            string refused = TestHost.Post("/DatasourceHandler/CreateDatasource", string.Format(req, "ledger7250", "SEDS_DATABASE"));
            Assert.Contains("not supported in cloud mode", refused);
            Assert.DoesNotContain("<errorCode>0</errorCode>", refused);
        }

        /// <summary>
        /// On standalone cloud 2, file-index sources get linked to the existing multinode data
        /// source. The test then checks that the multinode's shards are served from the one
        /// index-server node.
        /// </summary>
        [Fact]
        public void AStandaloneCloudSpreadsTheShardsOfItsMultinodeDataSourceOverItsNode()
        {
            // sourceType and subsourceType in collectionReq are what set up the multinode link
            // asserted below.
            const string req = "<CreateDataSourceReq><dataSource><datasourceName>{0}</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource><collectionReq>"
                + "<collectionName>{0}</collectionName><ciserver><cloudID>2</cloudID></ciserver><sourceType>SE_DSTYPE_FS_ONLY</sourceType><subsourceType>SE_DSTYPE_FS_INDEX</subsourceType></collectionReq></CreateDataSourceReq>";
            string created = TestHost.Post("/DatasourceHandler/CreateDatasource", string.Format(req, "fell7260"));
            // Finds the id of the existing multinode source by name. \d+ takes the first run of
            // digits in the reply, which is the int element's content.
            string multinode = Regex.Match(Ds("GetDataSourceId", "<datasourceName>fsindex_dataanalytics_multinode</datasourceName>"), "\\d+").Value;
            // The created source carries a multinodefederatedid property equal to that id.
            Assert.Contains("<propertyName>multinodefederatedid</propertyName><propertyValue>" + multinode + "</propertyValue>", created);
            // A second source on the same cloud must link to the same multinode id, not a new one.
            string second = TestHost.Post("/DatasourceHandler/CreateDatasource", string.Format(req, "moor7260"));
            Assert.Contains("<datasourceName>moor7260</datasourceName>", second);
            Assert.Contains("<propertyName>multinodefederatedid</propertyName><propertyValue>" + multinode + "</propertyValue>", second);
            // Takes the datasourceId that comes just before datasourceName moor7260 in the create
            // reply. It then reads that source's default handler and pulls handlerId out of the
            // JSON in the reply.
            string handler = Regex.Match(TestHost.Post("/SearchHandler/GetDefaultHandler", "<DataSourcesViewRequest><datasourceId>"
                + Regex.Match(second, "<datasourceId>(\\d+)</datasourceId><datasourceName>moor7260<").Groups[1].Value + "</datasourceId></DataSourcesViewRequest>"), "\"handlerId\":(\\d+)").Groups[1].Value;
            // The search query is written with '&amp;' because it travels inside XML; the server
            // receives q=*:*&wt=json.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/DCubeSearch/PerformSearch", "<DataSourcesEngineSearchRequest><type>Handler</type><handlerId>" + handler
                + "</handlerId><handlerName>default</handlerName><query>q=*:*&amp;wt=json</query></DataSourcesEngineSearchRequest>"));
            string urls = TestHost.Post("/DataSourceRoutesHandler/GetShardSolrUrls", "<DataSourcesEngineRoutesRequest><multinodeDsId>" + multinode + "</multinodeDsId></DataSourcesEngineRoutesRequest>");
            // The reply must name eight distinct shard URLs, shard_0 to shard_7, all on this index
            // server's port. Distinct makes a URL that appears more than once count once.
            Assert.Equal(8, Regex.Matches(urls, "127.0.0.1:" + Program.IndexServer.Port + "/solr/fsindex_dataanalytics_shard_[0-7]<").Select(m => m.Value).Distinct().Count());
        }

        /// <summary>
        /// Covers property update on an existing and a missing id, and mark-for-deletion, which
        /// flags the row but leaves the source readable.
        /// </summary>
        [Fact]
        public void PropertiesAreUpdatedAndTheMarkForDeletionKeepsTheName()
        {
            int id = Create(7111, "ledger-p", "SEDS_DATABASE", Prop("owner", "carol"));
            // One update both replaces an existing property value and adds a new property.
            Assert.Contains("<errorCode>0</errorCode>", Ds("UpdateDSExternalProperty", "<datasourceId>" + id + "</datasourceId><properties>" + Prop("owner", "dave") + Prop("region", "north") + "</properties>"));
            Assert.Equal("<string>dave</string>", Ds("GetDataSourceProperty", "<datasourceId>" + id + "</datasourceId><propertyName>owner</propertyName>"));
            Assert.Equal("<string>north</string>", Ds("GetDataSourceProperty", "<datasourceId>" + id + "</datasourceId><propertyName>region</propertyName>"));
            // An unknown id is answered with errorCode 9402.
            Assert.Contains("<errorCode>9402</errorCode>", Ds("UpdateDSExternalProperty", "<datasourceId>987655</datasourceId><properties>" + Prop("owner", "x") + "</properties>"));

            Assert.Contains("<errorCode>0</errorCode>", Ds("MarkDSForDeletion", "<datasourceId>" + id + "</datasourceId>"));
            // Marking writes "4" to the ci_attribute column of the datasource row; the test checks
            // the stored value only.
            Assert.Equal("4", WebDbStore.Value("datasource", "ci_attribute", "ci_id", id));
            Assert.Contains("<datasourceName>ledger-p</datasourceName>", Ds("GetDataSources", "<datasourceId>" + id + "</datasourceId>"));
            Assert.Contains("<errorCode>9402</errorCode>", Ds("MarkDSForDeletion", "<datasourceId>987655</datasourceId>"));
        }

        /// <summary>
        /// Repeats update, rename-by-create and cloud delete with an auditor token. It expects each
        /// one refused with 9402, then reads back with the default caller to prove nothing changed.
        /// </summary>
        [Fact]
        public void AUserWithoutRightsOnADataSourceChangesNothing()
        {
            int id = Create(7115, "ledger-r", "SEDS_DATABASE", Prop("owner", "cleo"));
            // Sends with the given authorization value instead of TestHost.Post's default, and
            // blocks on the reply text.
            System.Func<string, string, string> asAuditor = (path, xml) => TestHost.Send(path, "QSDK tok-auditor-3", xml).Content.ReadAsStringAsync().Result;
            Assert.Contains("<errorCode>9402</errorCode>", asAuditor("/DatasourceHandler/UpdateDSExternalProperty", "<DataSourcesRequest><datasourceId>" + id + "</datasourceId><properties>" + Prop("owner", "mallory") + "</properties></DataSourcesRequest>"));
            // Passing an existing datasourceId in a create request with a new name is a rename,
            // and it must be refused for this user.
            Assert.Contains("<errorCode>9402</errorCode>", asAuditor("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>7115</coreId><dataSource><datasourceId>" + id
                + "</datasourceId><datasourceName>renamed</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource><collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>"));
            Assert.Contains("<errorCode>9402</errorCode>", asAuditor("/DatasourceHandler/DeleteCloudDataSource", "<DataSourcesRequest><cloudId>1</cloudId></DataSourcesRequest>"));
            Assert.Contains("<datasourceName>ledger-r</datasourceName>", Ds("GetDataSources", "<datasourceId>" + id + "</datasourceId>"));
            Assert.Equal("<string>cleo</string>", Ds("GetDataSourceProperty", "<datasourceId>" + id + "</datasourceId><propertyName>owner</propertyName>"));
        }

        /// <summary>
        /// Deletes documents by query within one data source. The query must not reach documents of
        /// another source, and an '&amp;' in the query must survive the XML body.
        /// </summary>
        [Fact]
        public void DeleteDataRemovesTheMatchingDocumentsOfTheDataSource()
        {
            int id = Create(7121, "ledger-d", "SEDS_DATABASE", Prop("owner", "erin"));
            IndexServerStandIn.SolrCore core = Program.IndexServer.GetCore("core_7121", false);
            // Three documents: a (memo) and b (invoice) belong to this source, and c (memo)
            // belongs to source 99.
            foreach (string doc in new[] { "{id:'a',data_source:'" + id + "',kind:'memo'}", "{id:'b',data_source:'" + id + "',kind:'invoice'}", "{id:'c',data_source:'99',kind:'memo'}" })
                core.Add(Newtonsoft.Json.Linq.JObject.Parse(doc));
            // The kind:memo query, limited to this source's data, removes only a. Document c also
            // matches kind:memo but belongs to source 99, so it stays.
            Assert.Contains("<errorCode>0</errorCode>", Ds("DeleteDatasourceData", "<datasourceId>" + id + "</datasourceId><deleteQuery>kind:memo</deleteQuery><deleteOnlyDataSourceData>true</deleteOnlyDataSourceData>"));
            // Sorted ids make the check independent of the order the core returns documents in.
            Assert.Equal(new[] { "b", "c" }, core.Snapshot().Select(d => (string)d["id"]).OrderBy(s => s));
            core.Add(Newtonsoft.Json.Linq.JObject.Parse("{id:'e',data_source:'" + id + "',kind:'R&D'}"));
            // The XML body carries kind:"R&amp;D", so the server sees the quoted phrase
            // kind:"R&D". This call sends no deleteOnlyDataSourceData element.
            string rd = Ds("DeleteDatasourceData", "<datasourceId>" + id + "</datasourceId><deleteQuery>kind:\"R&amp;D\"</deleteQuery>");
            Assert.Contains("<errorCode>0</errorCode>", rd);
            // Document e is gone and b and c remain, so the decoded '&' matched the stored value.
            Assert.Equal(new[] { "b", "c" }, core.Snapshot().Select(d => (string)d["id"]).OrderBy(s => s));
            // Datasource id 0 is refused with a message, not treated as "all".
            Assert.Contains("Invalid datasource id", Ds("DeleteDatasourceData", "<datasourceId>0</datasourceId>"));
        }
            /// <summary>
            /// Same as Ds but wraps the fields in a DataSourcesJobRequest root.
            /// </summary>
            private static string Job(string path, string fields)
        {
            return TestHost.Post("/DatasourceHandler/" + path, "<DataSourcesJobRequest>" + fields + "</DataSourcesJobRequest>");
        }

        /// <summary>
        /// Starts a crawl job for a source with a pseudoclientid property, and finds the job id in
        /// status, history and job info. It then stops the job and checks the job table's status
        /// column.
        /// </summary>
        [Fact]
        public void CrawlJobStartsThroughTheJobManagerAndReportsItsStatus()
        {
            int id = Create(7131, "ledger-j", "SEDS_DATABASE", Prop("pseudoclientid", "4"));
            string ds = "<datasourceId>" + id + "</datasourceId>";
            // A body with only the datasource id starts a job; the reply state is RUNNING here.
            string started = Job("JobOperation", ds);
            Assert.Contains("<state>RUNNING</state>", started);
            string jobId = Regex.Match(started, "<jobId>(\\d+)</jobId>").Groups[1].Value;
            Assert.Contains("<jobId>" + jobId + "</jobId>", Job("GetStatus", ds));
            Assert.Contains("<jobId>" + jobId + "</jobId>", Job("GetDataSourceHistory", ds));
            // Stopping needs stopJob true and the job id; the state becomes DS_STOPPED.
            Assert.Contains("<state>DS_STOPPED</state>", Job("JobOperation", ds + "<stopJob>true</stopJob><jobId>" + jobId + "</jobId>"));
            Assert.Contains("<state>DS_STOPPED</state>", Job("GetDataSourceJobInfo", ds + "<category>ALL</category>"));
            // The job row's status column reads Killed after the stop.
            Assert.Equal("Killed", WebDbStore.Value("job", "status", "job_id", jobId));
            // An unknown datasource id gets a permission message, not a not-found one.
            Assert.Contains("User may not have permission on this datasource", Job("JobOperation", "<datasourceId>987656</datasourceId>"));
        }
    
        /// <summary>
        /// Crawls a real temporary folder with one text file and one binary file in a subfolder. It
        /// polls until the crawl is idle, then searches the indexed text.
        /// </summary>
        [Fact]
        public void CrawlJobOfTheIndexServerIndexesTheFilesOfItsFoldersAndEnds()
        {
            // Makes temp/crawl-7132-{guid}/sub in one call and keeps its parent, so every run gets
            // a fresh folder that holds the subfolder.
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "crawl-7132-" + System.Guid.NewGuid().ToString("N"), "sub")).Parent.FullName;
            // "quarterly payroll" is 9 + 1 + 7 = 17 characters, which is the Size the search must
            // report.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "notes.txt"), "quarterly payroll");
            // 300 zero bytes in the subfolder, so the count below covers files below the top
            // folder too.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "sub", "scan.bin"), new byte[300]);
            string ds = "<datasourceId>" + Create(7132, "files-j", "SEDS_FILESYSTEM", Prop("includedirectoriespath", folder)) + "</datasourceId>";
            // This route reports DS_RUNNING, unlike the RUNNING of the previous test.
            Assert.Contains("<state>DS_RUNNING</state>", Job("JobOperation", ds));
            string status = "";
            // Polls status up to 100 times with 50 ms between polls, about 5 seconds. It stops as
            // soon as DS_IDLE appears; on timeout the loop ends and the next assertion fails.
            for (int waited = 0; !status.Contains("<state>DS_IDLE</state>") && waited < 100; waited++, System.Threading.Thread.Sleep(50))
                status = Job("GetStatus", ds);
            // Both files are counted, the one in sub included.
            Assert.Contains("<totalcount>2</totalcount>", status);
            string found = TestHost.Post("/DatasourceHandler/PerformSearch", "<DataSourcesEngineQueryRequest>" + ds + "<handler>select</handler><query>q=content:payroll&amp;fl=FileName,Size</query></DataSourcesEngineQueryRequest>");
            // Only the text file contains payroll, so exactly one hit comes back, with its name
            // and 17-byte size.
            Assert.Contains("\"numFound\":1", found);
            Assert.Contains("{\"FileName\":\"notes.txt\",\"Size\":17}", found);
            // A finished crawl can be started again.
            Assert.Contains("<state>DS_RUNNING</state>", Job("JobOperation", ds));
        }

        /// <summary>
        /// SetStatus takes a JSON object in jsonData. GetStatus reads back its crawlState as state
        /// and numAdded as its own element.
        /// </summary>
        [Fact]
        public void StatusSetForADataSourceIsWhatItsStatusReads()
        {
            int id = Create(7135, "ledger-st", "SEDS_DATABASE", Prop("owner", "dora"));
            string ds = "<datasourceId>" + id + "</datasourceId>";
            Assert.Contains("<errorCode>0</errorCode>", Job("SetStatus", ds + "<jsonData>{\"crawlState\":\"DS_PAUSED\",\"numAdded\":12}</jsonData>"));
            string status = Job("GetStatus", ds);
            Assert.Contains("<numAdded>12</numAdded>", status);
            Assert.Contains("<state>DS_PAUSED</state>", status);
        }

        /// <summary>
        /// Posts a weekly schedule through UpdateSchedule. The test checks that it reaches both the
        /// index-server record and the datasourceSchedule table, and covers an unknown id and a
        /// body without a schedule.
        /// </summary>
        [Fact]
        public void ScheduleGoesToTheServletAndIsStored()
        {
            int id = Create(7141, "ledger-s", "SEDS_DATABASE", Prop("owner", "fay"));
            string schedule = "<schedule><day>MONDAY</day><hour>4</hour><isActive>true</isActive><minutes>30</minutes><repeatUnits>WEEKLY</repeatUnits></schedule>";
            // UpdateSchedule takes a bare SEDataSource body, not the DataSourcesRequest wrapper,
            // and echoes the source back.
            Assert.Contains("<datasourceName>ledger-s</datasourceName>", TestHost.Post("/DatasourceHandler/UpdateSchedule", "<SEDataSource><datasourceId>" + id + "</datasourceId>" + schedule + "</SEDataSource>"));
            // The index-server record stores the minutes as the string "30" under schedule.minute.
            Assert.Equal("30", (string)Program.IndexServer.SeaDataSource(id)["schedule"]["minute"]);
            Assert.Equal("4", WebDbStore.Value("datasourceSchedule", "hour", "datasourceId", id));
            // A second source with createclient and hostname properties must also accept the same
            // schedule.
            int archived = Create(7142, "ledger-sa", "SEDS_DATABASE", Prop("createclient", "archiverClient") + Prop("hostname", "127.0.0.1"));
            Assert.Contains("<datasourceName>ledger-sa</datasourceName>", TestHost.Post("/DatasourceHandler/UpdateSchedule", "<SEDataSource><datasourceId>" + archived + "</datasourceId>" + schedule + "</SEDataSource>"));
            Assert.Contains("Couldn't fetch coreId for datasource", TestHost.Post("/DatasourceHandler/UpdateSchedule", "<SEDataSource><datasourceId>987657</datasourceId>" + schedule + "</SEDataSource>"));
            // A known id with no schedule element is answered with "Input request is empty".
            Assert.Contains("Input request is empty", TestHost.Post("/DatasourceHandler/UpdateSchedule", "<SEDataSource><datasourceId>" + id + "</datasourceId></SEDataSource>"));
        }
    
        /// <summary>
        /// Runs search, index-stats, push-counter and upload-path routes against core_7151
        /// directly, and covers an empty handler and id 0.
        /// </summary>
        [Fact]
        public void EngineQueriesGoToTheCoreOfTheDataSource()
        {
            int id = Create(7151, "ledger-q", "SEDS_DATABASE", Prop("owner", "gus"));
            IndexServerStandIn.SolrCore core = Program.IndexServer.GetCore("core_7151", false);
            // Two memo documents and one invoice, so kind:memo must find 2.
            foreach (string doc in new[] { "{id:'m1',kind:'memo'}", "{id:'m2',kind:'memo'}", "{id:'i1',kind:'invoice'}" })
                core.Add(Newtonsoft.Json.Linq.JObject.Parse(doc));
            // {0} is the datasource id, {1} the handler and {2} the query, used by every engine
            // route below.
            const string q = "<DataSourcesEngineQueryRequest><datasourceId>{0}</datasourceId><handler>{1}</handler><query>{2}</query></DataSourcesEngineQueryRequest>";
            string found = TestHost.Post("/DatasourceHandler/PerformSearch", string.Format(q, id, "select", "q=kind:memo&amp;fl=id"));
            Assert.Contains("<errorCode>0</errorCode>", found);
            Assert.Contains("\"numFound\":2", found);
            Assert.Contains("{\"id\":\"m2\"}", found);
            // Runs before o1 is added, so the core holds exactly the three documents.
            Assert.Contains("\"numDocs\":3", TestHost.Post("/DatasourceHandler/PerformLukeHandler", string.Format(q, id, "", "numTerms=0")));
            core.Add(Newtonsoft.Json.Linq.JObject.Parse("{id:'o1',data_source:'99'}"));
            // With four documents now in the core (o1 belongs to source 99), the counter is
            // expected in errLogMessage as 3, followed by errorCode 0.
            Assert.Contains("<errLogMessage>3</errLogMessage><errorCode>0</errorCode>", TestHost.Post("/DatasourceHandler/GetPushCounter", string.Format(q, id, "", "")));
            Assert.Contains("Input query handler is empty", TestHost.Post("/DatasourceHandler/PerformSearch", string.Format(q, id, "", "q=*:*")));
            // The upload path ends in the core name and the datasource id joined with the
            // platform's separator, for example core_7151/{id} on Unix.
            Assert.EndsWith(System.IO.Path.Combine("core_7151", id.ToString()) + "</uploadPath></SEGetUploadInfoResp>", TestHost.Post("/DatasourceHandler/GetUploadInfoPath", string.Format(q, id, "", "")));
            // Datasource id 0 is answered with errorCode 10061.
            Assert.Contains("<errorCode>10061</errorCode>", TestHost.Post("/DatasourceHandler/GetUploadInfoPath", string.Format(q, 0, "", "")));
        }
    
        /// <summary>
        /// Creates two analytics jobs on one source and starts one. It edits by name, reads config
        /// and status, and deletes, checking that each job's state stays separate.
        /// </summary>
        [Fact]
        public void MathAnalyticsJobsAreCreatedStartedAndDeleted()
        {
            int id = Create(7161, "ledger-m", "SEDS_DATABASE", Prop("owner", "hal"));
            // The create and edit body names the datasource in id; jobs are matched by name on
            // edit.
            string create = "<AnalyticsJobRequest><id>" + id + "</id><jobPhase>{0}</jobPhase><name>{1}</name></AnalyticsJobRequest>";
            string job = "<DataSourcesJobRequest><datasourceId>" + id + "</datasourceId><analyticsJobId>{0}</analyticsJobId></DataSourcesJobRequest>";
            string out1 = TestHost.Post("/DatasourceHandler/CreateMathAnalyticsJob", string.Format(create, "TRAINING", "forecast"));
            string out2 = TestHost.Post("/DatasourceHandler/CreateMathAnalyticsJob", string.Format(create, "TRAINING", "cluster"));
            // The new job's id comes back in msg.
            string jobId = Regex.Match(out1, "<msg>(\\d+)</msg>").Groups[1].Value;
            string other = Regex.Match(out2, "<msg>(\\d+)</msg>").Groups[1].Value;
            Assert.NotEqual(jobId, other);
            // An empty analyticsJobId lists the source's jobs. The JSON has a space after the
            // colon, so the fragment includes it.
            Assert.Contains("\"jobName\": \"cluster\"", TestHost.Post("/DatasourceHandler/GetMathAnalyticsJobDetails", string.Format(job, "")));
            Assert.Contains("\"status\":\"RUNNING\"", TestHost.Post("/DatasourceHandler/StartMathAnalyticsJob", string.Format(job, jobId)));
            Assert.Contains("<msg>RUNNING</msg>", TestHost.Post("/DatasourceHandler/GetMathAnalyticsJobStatus", string.Format(job, jobId)));
            // The job that was not started stays CREATED.
            Assert.Contains("<msg>CREATED</msg>", TestHost.Post("/DatasourceHandler/GetMathAnalyticsJobStatus", string.Format(job, other)));
            // Editing forecast moves it to DATA_CREATION, which its config shows below.
            Assert.Contains("<msg>Job forecast updated</msg>", TestHost.Post("/DatasourceHandler/EditMathAnalyticsJob", string.Format(create, "DATA_CREATION", "forecast")));
            TestHost.Post("/DatasourceHandler/CreateMathAnalyticsJob", string.Format(create, "TRAINING", "R&amp;D plan"));
            string edited = TestHost.Post("/DatasourceHandler/EditMathAnalyticsJob", string.Format(create, "TRAINING", "R&amp;D plan"));
            // The name is escaped in the request and the reply carries it escaped again, as
            // R&amp;D plan.
            Assert.Contains("<msg>Job R&amp;D plan updated</msg>", edited);
            // The config comes back as escaped XML text inside the reply, hence the &lt; and &gt;
            // in the fragment.
            Assert.Contains("DATA_CREATION&lt;/jobPhase&gt;", TestHost.Post("/DatasourceHandler/GetMathAnalyticsJobConfig", string.Format(job, jobId)));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/DatasourceHandler/DeleteMathAnalyticsJob", string.Format(job, jobId)));
            // After the delete, the job list no longer names forecast, and starting the deleted id
            // fails by id.
            Assert.DoesNotContain("forecast", TestHost.Post("/DatasourceHandler/GetMathAnalyticsJobDetails", string.Format(job, "")));
            Assert.Contains("No math analytics job " + jobId, TestHost.Post("/DatasourceHandler/StartMathAnalyticsJob", string.Format(job, jobId)));
            Assert.Contains("Job Name is empty", TestHost.Post("/DatasourceHandler/EditMathAnalyticsJob", string.Format(create, "TRAINING", "")));
        }
    
        /// <summary>
        /// Covers entity update and read, report handlers, application details and connections.
        /// Connections are also checked against a user without rights.
        /// </summary>
        [Fact]
        public void EntitiesHandlersApplicationsAndConnectionsAreLookedUp()
        {
            const string e = "<DataSourcesEntityRequest>{0}</DataSourcesEntityRequest>";
            // operationType 1 on entity 7171 is answered as a pair, Item1 1 and Item2 0.
            Assert.Contains("<Item1>1</Item1><Item2>0</Item2>", TestHost.Post("/DatasourceHandler/UpdateEntityById", string.Format(e, "<entityId>7171</entityId><entityDetails /><operationType>1</operationType>")));
            // Read before the operationType 3 call below, which changes what later reads return.
            string entity = TestHost.Post("/DatasourceHandler/GetEntity", string.Format(e, "<entityId>7171</entityId>"));
            TestHost.Post("/DatasourceHandler/UpdateEntityById", string.Format(e, "<entityId>7171</entityId><operationType>3</operationType>"));
            Assert.Equal("<EntityDetailsResp />", entity);
            // After operationType 3 the read answers an empty body.
            Assert.Equal("", TestHost.Post("/DatasourceHandler/GetEntity", string.Format(e, "<entityId>7171</entityId>")));
            // An entity id equal to a fresh datasource id also reads as empty.
            Assert.Equal("", TestHost.Post("/DatasourceHandler/GetEntity", string.Format(e, "<entityId>" + Create(7176, "ledger-e", "SEDS_DATABASE", "") + "</entityId>")));

            WebDbStore.Insert("searchView", "SearchViewId", "7172", "ReferenceId", "7170", "SearchViewName", "r1");
            WebDbStore.Insert("searchView", "SearchViewId", "7173", "ReferenceId", "7170", "SearchViewName", "r2");
            // Returns the SearchViewIds of every view sharing ReferenceId 7170, in the order
            // shown.
            Assert.Equal("<ArrayOfInt><int>7172</int><int>7173</int></ArrayOfInt>", TestHost.Post("/DatasourceHandler/GetReportHandlers", string.Format(e, "<reportId>7170</reportId>")));

            // The secret is stored with a five-character prefix in front of its Base64 text.
            WebDbStore.Insert("applicationDetails", "accountType", "7174", "appId", "app-7174", "appSecret", "xxxxx" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("s3cret")));
            string app = TestHost.Post("/DatasourceHandler/GetApplicationDetails", string.Format(e, "<datasourceType>7174</datasourceType>"));
            Assert.Contains(Prop("appId", "app-7174"), app);
            // Prop wraps the value in its tags, so this only matches when the reply holds the
            // Base64 text without the prefix.
            Assert.Contains(Prop("appSecret", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("s3cret"))), app);
            // A type with no row gives a reply with no properties element.
            Assert.DoesNotContain("<properties>", TestHost.Post("/DatasourceHandler/GetApplicationDetails", string.Format(e, "<datasourceType>7175</datasourceType>")));

            // A body without connectionId creates a connection; its new id is parsed from the
            // reply.
            string conn = TestHost.Post("/DatasourceHandler/UpdateConnection", "<SEConnectionProperty><connectionName>warehouse</connectionName><machineName>db7</machineName><username>ann</username><port>1433</port></SEConnectionProperty>");
            string connId = Regex.Match(conn, "<connectionId>(\\d+)</connectionId>").Groups[1].Value;
            // With a connectionId, the same route updates that connection in place.
            TestHost.Post("/DatasourceHandler/UpdateConnection", "<SEConnectionProperty><connectionId>" + connId + "</connectionId><connectionName>warehouse2</connectionName><machineName>db8</machineName></SEConnectionProperty>");
            string read = TestHost.Post("/DatasourceHandler/Getconnections", string.Format(e, "<connectionId>" + connId + "</connectionId>"));
            // The create reply lists createUTCTime directly after the name.
            Assert.Contains("<connectionName>warehouse</connectionName><createUTCTime>", conn);
            Assert.Contains("<connectionName>warehouse2</connectionName>", read);
            Assert.Contains("<machineName>db8</machineName>", read);
            TestHost.Post("/DatasourceHandler/UpdateConnection", "<SEConnectionProperty><connectionName>depot</connectionName><machineName>db9</machineName></SEConnectionProperty>");
            // connectionId 0 lists every connection, so both warehouse2 and depot appear.
            string all = TestHost.Post("/DatasourceHandler/Getconnections", string.Format(e, "<connectionId>0</connectionId>"));
            Assert.Contains("<connectionName>warehouse2</connectionName>", all);
            Assert.Contains("<connectionName>depot</connectionName>", all);
            // A read by the auditor token is answered with 10606.
            Assert.Contains("<errorCode>10606</errorCode>", TestHost.Send("/DatasourceHandler/Getconnections", "QSDK tok-auditor-3", string.Format(e, "<connectionId>" + connId + "</connectionId>")).Content.ReadAsStringAsync().Result);
            string hijack = TestHost.Send("/DatasourceHandler/UpdateConnection", "QSDK tok-auditor-3", "<SEConnectionProperty><connectionId>" + connId
                + "</connectionId><connectionName>hijack</connectionName><machineName>evil</machineName></SEConnectionProperty>")
                .Content.ReadAsStringAsync().Result;
            // An update by the auditor is answered as not found, 9403, and returns no connections
            // list. The reads after it prove the row is unchanged.
            Assert.Contains("<errLogMessage>Connection " + connId + " not found</errLogMessage><errorCode>9403</errorCode>", hijack);
            Assert.DoesNotContain("<connections>", hijack);
            read = TestHost.Post("/DatasourceHandler/Getconnections", string.Format(e, "<connectionId>" + connId + "</connectionId>"));
            Assert.Contains("<connectionName>warehouse2</connectionName>", read);
            Assert.Contains("<machineName>db8</machineName>", read);
            // An unknown id gives the same not-found message.
            Assert.Contains("Connection 987658 not found", TestHost.Post("/DatasourceHandler/UpdateConnection", "<SEConnectionProperty><connectionId>987658</connectionId></SEConnectionProperty>"));
        }
    
        /// <summary>
        /// Shares a data source with a user, replaces the sharing with another user, and then
        /// shares its handler alone. Each time it checks the association rows.
        /// </summary>
        [Fact]
        public void SharingADataSourceGrantsThePermissionsToTheUser()
        {
            int id = Create(7181, "ledger-sh", "SEDS_DATABASE", Prop("owner", "ivy"));
            // {0} is the association operation and {1} the user id. Permissions 1 and 31 are
            // granted each time.
            string share = "<UpdateSecurityAssociationRequest><entityAssociated><entity><GenericEntity><_type_>eDataSource</_type_><seaDataSourceId>" + id + "</seaDataSourceId></GenericEntity></entity></entityAssociated>"
                + "<securityAssociations><associationsOperationType>{0}</associationsOperationType><associations><SecurityAssociationForEntity><userOrGroup><GenericEntity><userId>{1}</userId></GenericEntity></userOrGroup>"
                + "<properties><permissions><PermissionEntity><permissionId>1</permissionId></PermissionEntity><PermissionEntity><permissionId>31</permissionId></PermissionEntity></permissions></properties></SecurityAssociationForEntity></associations></securityAssociations></UpdateSecurityAssociationRequest>";
            Assert.Contains("<seaDataSourceId>" + id + "</seaDataSourceId>", TestHost.Post("/DatasourceHandler/SharingDataSource", string.Format(share, "eAssociationAdd", 2)));
            // The permission ids are stored joined by ';' under entity type 132.
            Assert.Equal("1;31", WebDbStore.Value("association", "permissions", "entityType", 132, "entityId", id, "userId", 2));
            TestHost.Post("/DatasourceHandler/SharingDataSource", string.Format(share, "eAssociationReplace", 1));
            // Replace drops user 2's row and leaves only user 1's.
            Assert.Null(WebDbStore.Find("association", "entityType", 132, "entityId", id, "userId", 2));
            Assert.NotNull(WebDbStore.Find("association", "entityType", 132, "entityId", id, "userId", 1));
            // The handler is the searchView row of this data source.
            string handler = WebDbStore.Value("searchView", "SearchViewId", "DataSourceId", id);
            // Keeps everything from securityAssociations onward, so the {0} and {1} placeholders
            // still apply to the handler-only request.
            string handlerOnly = "<UpdateSecurityAssociationRequest><entityAssociated><entity><GenericEntity><entityType>1</entityType><entityId>" + handler
                + "</entityId></GenericEntity></entity></entityAssociated>" + share.Substring(share.IndexOf("<securityAssociations>"));
            string shared = TestHost.Post("/DatasourceHandler/SharingDataSource", string.Format(handlerOnly, "eAssociationAdd", 2));
            Assert.Contains("<entityId>" + handler + "</entityId>", shared);
            // The handler's association row is stored under entity type 157 with the same
            // permissions.
            Assert.Equal("1;31", WebDbStore.Value("association", "permissions", "entityType", 157, "entityId", handler, "userId", 2));
            // An empty request gets an empty array back.
            Assert.Equal("<ArrayOfGenericEntityResponse />", TestHost.Post("/DatasourceHandler/SharingDataSource", "<UpdateSecurityAssociationRequest />"));
        }
    
        /// <summary>
        /// Adds two search views and one report view, lists each kind, reads and saves handlers,
        /// and deletes a view, all for one source.
        /// </summary>
        [Fact]
        public void SearchViewsAndHandlersOfADataSource()
        {
            int id = Create(7191, "ledger-v", "SEDS_DATABASE", Prop("owner", "jo"));
            const string v = "<DataSourcesViewRequest><datasourceId>{0}</datasourceId><viewId>{1}</viewId><handlerName>{2}</handlerName><statusType>{3}</statusType></DataSourcesViewRequest>";
            const string view = "<SESearchView><dataSourceId>{0}</dataSourceId><searchViewName>{1}</searchViewName><viewInfo>{2}</viewInfo></SESearchView>";
            string a = TestHost.Post("/SearchHandler/UpdateSearchView", string.Format(view, id, "by-owner", "{\"fl\":\"owner\"}"));
            string b = TestHost.Post("/SearchHandler/UpdateSearchView", string.Format(view, id, "by-date", "{\"fl\":\"date\"}"));
            // Adds a referenceId after viewInfo in the same template to make a report view.
            string r = TestHost.Post("/SearchHandler/UpdateReportView", string.Format(view, id, "monthly", "{\"report\":1}").Replace("</viewInfo>", "</viewInfo><referenceId>1</referenceId>"));
            string byOwner = Regex.Match(a, "<searchViewId>(\\d+)</searchViewId>").Groups[1].Value;
            Assert.Contains("<searchViewName>monthly</searchViewName>", r);
            string views = TestHost.Post("/SearchHandler/GetSearchViews", string.Format(v, id, 0, "", "View"));
            Assert.Contains("<searchViewName>by-owner</searchViewName>", views);
            Assert.Contains("<searchViewName>by-date</searchViewName>", views);
            // The report view must not appear in the search-view list.
            Assert.DoesNotContain("monthly", views);
            Assert.Contains("<searchViewName>monthly</searchViewName>", TestHost.Post("/SearchHandler/GetReportsViews", string.Format(v, id, 0, "", "View")));
            Assert.Contains("\"handlerName\":\"default\"", TestHost.Post("/SearchHandler/GetHandlers", string.Format(v, id, 0, "", "View")));
            // The default handler's parameters are prefixed with cvdefaults.{core name}.
            Assert.Contains("cvdefaults.core_7191.q=", TestHost.Post("/DatasourceHandler/GetHandlerByHandlerName", "<DataSourcesEntityRequest><datasourceId>" + id + "</datasourceId><handlerName>default</handlerName></DataSourcesEntityRequest>"));
            // The handler is saved as JSON inside an XML json element.
            string saved = TestHost.Post("/SearchHandler/saveHandlerInfo", "<DataSourcesJsonRequest><json>{\"handlerName\":\"memos\",\"dataSourceId\":" + id + ",\"handlerInfo\":{\"defaultParams\":{\"q\":[\"kind:memo\"]}}}</json></DataSourcesJsonRequest>");
            Assert.Contains("\"defaultParams\":{\"q\":[\"kind:memo\"]}", saved);
            Assert.Contains("\"handlerName\":\"memos\",\"dataSourceId\":" + id, TestHost.Post("/SearchHandler/GetHandlerByHandlerName", string.Format(v, id, 0, "memos", "View")));
            // Deletes by the id parsed from the first view's reply.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SearchHandler/DeleteSESearchView", string.Format(v, id, byOwner, "", "View")));
            Assert.DoesNotContain("by-owner", TestHost.Post("/SearchHandler/GetSearchViews", string.Format(v, id, 0, "", "View")));
            // An empty view name is refused with a message.
            Assert.Contains("Empty search view name provided", TestHost.Post("/SearchHandler/UpdateSearchView", string.Format(view, id, "", "x")));
        }
    
        /// <summary>
        /// Launches a crawl through each of six job-manager routes and checks the job rows, task
        /// XML and combined status. A source without a crawl type is refused.
        /// </summary>
        [Fact]
        public void CrawlJobManagersSubmitTheCrawlTask()
        {
            // The subclient, plan, crawl type and backed-up subclient properties are what the job
            // managers read when launching.
            int id = Create(7201, "ledger-c", "SEDS_DATABASE", Prop("subclientid", "11") + Prop("pseudoclientid", "4") + Prop("dcplanid", "5") + Prop("crawltype", "CrawlFull") + Prop("backedupsubclientids", "12"));
            const string c = "<DataSourcesCrawlRequest><datasourceId>{0}</datasourceId><subclientIdList><int>11</int></subclientIdList><entityId>4</entityId><entityType>CLIENT</entityType></DataSourcesCrawlRequest>";
            // The route is spelled LauchJob. Each launch yields the first job id in its reply, and
            // the array keeps the managers' order.
            string[] launched = new[] { "CloudAppDatasourceCrawlJobManager", "DBAnalyticsDatasourceCrawlJobManager", "BackedUpDatasourceCrawlJobManager", "FileAnalyticsJobManager", "ImportIndexExchangeJobManager", "ImportIndexJobManager" }
                .Select(m => Regex.Match(TestHost.Post("/" + m + "/LauchJob", string.Format(c, id)), "<jobIds><string>(\\d+)</string>").Groups[1].Value).ToArray();
            // Sorting both sides compares the sets, so the job table must hold exactly these six
            // ids for the source, with no extra ones.
            Assert.Equal(launched.OrderBy(j => j), WebDbStore.Select("job", "datasourceId", id).Select(j => j["job_id"]).OrderBy(j => j));
            // launched[1] is the DBAnalytics manager's job, and its task XML names DB_COLLECTION.
            Assert.Contains("DB_COLLECTION", WebDbStore.Value("task", "xml", "taskId", WebDbStore.Value("job", "taskId", "job_id", launched[1])));
            // launched[4] is the ImportIndexExchange manager's job, and its task XML names
            // remoteSolrs.
            Assert.Contains("remoteSolrs", WebDbStore.Value("task", "xml", "taskId", WebDbStore.Value("job", "taskId", "job_id", launched[4])));
            string status = TestHost.Post("/DatasourceCrawlStatus/GetDSJobResponse", string.Format(c, id));
            Assert.Contains("<state>RUNNING</state>", status);
            // The status reply must name at least one of the launched jobs.
            Assert.Contains(launched, j => status.Contains("<jobId>" + j + "</jobId>"));
            int bare = Create(7202, "ledger-c2", "SEDS_DATABASE", Prop("owner", "kim"));
            // A source without a crawltype property is answered with "Unable to get crawl type".
            Assert.Contains("Unable to get crawl type", TestHost.Send("/DatasourceCrawlStatus/GetDSJobResponse", TestHost.Admin, string.Format(c, bare)).Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
    
        /// <summary>
        /// Saves a federated search over the default handlers of two sources. It reads the search
        /// back by id and name, and covers a name mismatch and missing handlers.
        /// </summary>
        [Fact]
        public void FederatedViewJoinsTheHandlersOfTwoDataSources()
        {
            int a = Create(7211, "ledger-fa", "SEDS_DATABASE", Prop("owner", "lee"));
            int b = Create(7212, "ledger-fb", "SEDS_DATABASE", Prop("owner", "max"));
            int fed = Create(7213, "ledger-fed", "SEDS_FEDERATED", Prop("owner", "ned"));
            const string v = "<DataSourcesViewRequest><datasourceId>{0}</datasourceId><viewId>{1}</viewId><federatedViewName>{2}</federatedViewName><query>{3}</query></DataSourcesViewRequest>";
            // Reads a source's default handler and pulls handlerId out of the JSON in the reply.
            System.Func<int, string> handlerOf = ds => Regex.Match(TestHost.Post("/SearchHandler/GetDefaultHandler", string.Format(v, ds, 0, "", "")), "\"handlerId\":(\\d+)").Groups[1].Value;
            string saved = TestHost.Post("/SearchHandler/saveFederatedInfo", "<DataSourcesJsonRequest><json>{\"federateSearchName\":\"ledgers\",\"dataSourceId\":" + fed
                + ",\"handlerInfos\":[{\"handlerId\":" + handlerOf(a) + "},{\"handlerId\":" + handlerOf(b) + "}]}</json></DataSourcesJsonRequest>");
            string fedId = Regex.Match(saved, "\"federateSearchId\":(\\d+)").Groups[1].Value;
            // The saved federated search counts both handlers.
            Assert.Contains("\"handlerCount\":2", saved);
            string views = TestHost.Post("/SearchHandler/GetFederatedSearchViewInfos", string.Format(v, 0, fedId, "ledgers", ""));
            Assert.Contains("\"dataSourceName\":\"ledger-fa\"", views);
            // The view infos carry each member source's name and core.
            Assert.Contains("\"coreName\":\"core_7212\"", views);
            System.Net.Http.HttpResponseMessage mismatch = TestHost.Send("/SearchHandler/GetFederatedSearchViewInfos", TestHost.Admin, string.Format(v, 0, fedId, "other", ""));
            // A name that does not belong to the id is answered with HTTP 400 and a message.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, mismatch.StatusCode);
            Assert.Contains("Mismatch in input handler id and handler name", mismatch.Content.ReadAsStringAsync().Result);
            // Saving without handlerInfos is refused.
            Assert.Contains("Handler info cannot be empty", TestHost.Post("/SearchHandler/saveFederatedInfo", "<DataSourcesJsonRequest><json>{\"federateSearchName\":\"x\",\"dataSourceId\":" + fed + "}</json></DataSourcesJsonRequest>"));
        }
    
        /// <summary>
        /// A client source with candelete false survives a forced delete, along with its core; one
        /// with candelete true is deleted.
        /// </summary>
        [Fact]
        public void AClientDataSourceMarkedNotDeletableStays()
        {
            int kept = Create(7221, "ledger-keep", "SEDS_DATABASE", Prop("pseudoclientid", "4") + Prop("candelete", "false"));
            int free = Create(7222, "ledger-free", "SEDS_DATABASE", Prop("pseudoclientid", "4") + Prop("candelete", "true"));
            Assert.Contains("Data source cannot be deleted", Ds("DeleteDatasource", "<datasourceId>" + kept + "</datasourceId><forceDelete>true</forceDelete>"));
            Assert.Contains("<datasourceName>ledger-keep</datasourceName>", Ds("GetDataSources", "<datasourceId>" + kept + "</datasourceId>"));
            Assert.NotNull(Program.IndexServer.GetCore("core_7221", false));
            Assert.Contains("<errorCode>0</errorCode>", Ds("DeleteDatasource", "<datasourceId>" + free + "</datasourceId><forceDelete>true</forceDelete>"));
            Assert.DoesNotContain("ledger-free", Ds("GetDataSources", "<datasourceId>" + free + "</datasourceId>"));
        }
    
        /// <summary>
        /// Drops core 7231 and its collection row. Core 7232, which has no collection row, is left
        /// alone.
        /// </summary>
        [Fact]
        public void AnOrphanCollectionIsDroppedFromTheIndexServer()
        {
            Program.IndexServer.GetCore("core_7231", true);
            // This collection row also sets ownerId, unlike the rows made by Create.
            WebDbStore.Insert("collection", "coreId", 7231, "coreName", "core_7231", "actualCoreName", "core_7231", "cloudId", "1", "clientId", "3", "ownerId", "1");
            Program.IndexServer.GetCore("core_7232", true);
            Assert.Contains("<errorCode>0</errorCode>", Ds("DeleteOrphanCollection", "<coreId>7231</coreId>"));
            Assert.Null(Program.IndexServer.GetCore("core_7231", false));
            Assert.NotNull(Program.IndexServer.GetCore("core_7232", false));
            Assert.Null(WebDbStore.Find("collection", "coreId", 7231));
        }
    
        /// <summary>
        /// Lists two of three sources by a comma-separated dsList in summary form, with their
        /// properties. An unknown type is refused.
        /// </summary>
        [Fact]
        public void ListedDataSourcesComeWithTheirDeleteFlags()
        {
            // This source sets candelete false and an appname containing a space, which must come
            // back unchanged.
            int a = Create(7241, "ledger-la", "SEDS_DATABASE", Prop("candelete", "false") + Prop("appname", "ledger app"));
            int b = Create(7242, "ledger-lb", "SEDS_DATABASE", Prop("owner", "pat"));
            int c = Create(7243, "ledger-lc", "SEDS_DATABASE", Prop("owner", "quinn"));
            string listed = Ds("GetDataSources", "<summary>1</summary><dsList>" + a + "," + b + "</dsList>");
            Assert.Contains("<datasourceName>ledger-la</datasourceName>", listed);
            Assert.Contains("<datasourceName>ledger-lb</datasourceName>", listed);
            Assert.DoesNotContain("ledger-lc", listed);
            Assert.Contains(Prop("appname", "ledger app"), listed);
            // Type 99999 is refused; the expected text matches the server's wording exactly.
            Assert.Contains("Input datsource type is invalid", Ds("GetDataSources", "<type>99999</type><dsList>" + c + "</dsList>"));
        }
    }
}
