/*
 * Drives the host's data-source engine routes end to end. Each test seeds rows through WebDbStore
 * and writes documents straight into the index server over HTTP with Index. It then posts XML
 * requests through TestHost and checks the response text or the stored rows. The
 * [Collection("host")] attribute places the class in xunit's host collection, so its tests do not
 * run in parallel with others in that collection. Each test uses its own range of ids and core
 * names (7301, 7401, 8001 and so on), so rows and cores from different tests stay apart.
 * Background jobs such as exports are followed by polling a status route until a marker text
 * appears.
 */
using System.Net.Http;
using System.Text;
using System.Linq;
using DM2WebDB;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The data-source engine jobs (D13-D24 in shared/jobs.md), called through the host's routes.</summary>
    [Collection("host")]
    public class DataSourcesEngineJobsTests
    {
        /// <summary>
        /// One client shared by every test for direct reads and writes to the index server. It
        /// bypasses the host's routes, so setup and checks do not depend on the routes under test.
        /// </summary>
        private static readonly HttpClient engine = new HttpClient();

        private static string Engine(string path)
        {
            return "http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "") + "/solr/" + path;
        }

        /// <summary>
        /// Posts a JSON array of documents to the core's update handler with commit=true, so the
        /// documents are searchable as soon as the call returns. .Result blocks until the response
        /// arrives. EnsureSuccessStatusCode throws on a non-2xx status, which fails the calling
        /// test during setup.
        /// </summary>
        private static void Index(string core, string json)
        {
            engine.PostAsync(Engine(core + "/update?commit=true"), new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Inserts a file-system data-source row whose id is ci_id and whose name, core name and
        /// actual core name are all the given core. The row is on cloud 1 and client 3. Routes
        /// given this id then work against that core, as the search and status-sync tests show.
        /// </summary>
        private static void DataSource(int id, string core)
        {
            WebDbStore.Insert("datasource", "ci_id", id, "ci_name", core, "cloud_id", 1, "ClientId", 3, "actual_core_name", core, "core_name", core,
                "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "FS");
        }

        [Fact]
        public void HandlerSearchRunsTheViewQueryOnTheDataSourceCore()
        {
            // The view row inserted next (id 7311) points at this data source, and its ViewInfo
            // query adds fq=kind:memo. Of the three indexed documents, only m1 and m2 have kind
            // memo.
            DataSource(7301, "DC_cube_7301");
            Index("DC_cube_7301", "[{\"id\":\"m1\",\"kind\":\"memo\",\"title\":\"budget\"},{\"id\":\"m2\",\"kind\":\"memo\",\"title\":\"plan\"},{\"id\":\"l1\",\"kind\":\"letter\",\"title\":\"budget\"}]");
            WebDbStore.Insert("searchView", "SearchViewId", 7311, "DataSourceId", 7301, "SearchViewName", "memos", "Status", 1, "OwnerUserId", 1,
                "ViewInfo", "{\"inputHandler\":{},\"query\":\"fq=kind:memo\"}");
            // Template for a handler search; {0} is the handler name. The &amp; is XML escaping,
            // so the route receives the query q=*:*&wt=json.
            const string req = "<DataSourcesEngineSearchRequest><type>Handler</type><handlerId>7311</handlerId><handlerName>{0}</handlerName><query>q=*:*&amp;wt=json</query></DataSourcesEngineSearchRequest>";
            string found = TestHost.Post("/DCubeSearch/PerformSearch", string.Format(req, "memos"));
            Assert.Contains("m1", found);
            Assert.Contains("m2", found);
            // l1 is left out because its kind is letter, which the view's filter excludes even
            // though the request itself asks for everything.
            Assert.DoesNotContain("l1", found);
            // The BuildQuery route answers with the composed query, and that text carries the
            // view's own filter.
            Assert.Contains("fq=kind:memo", TestHost.Post("/DCubeSearch/BuildQuery", string.Format(req, "memos")));
            // Same handler id with the name "letters", which does not match the view name "memos".
            // The route answers with error code 10851 instead of results.
            Assert.Contains("<errorCode>10851</errorCode>", TestHost.Post("/DCubeSearch/PerformSearch", string.Format(req, "letters")));
            // Starts a CSV export through the handler with fl=id and q=*:*. The regex takes the
            // word characters inside the first <name> element as the export token; with no match,
            // Groups[1].Value is an empty string.
            string token = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/ExportHandler/exportHandlerCSV", "<DataSourcesEngineExportRequest><handlerId>7311</handlerId><type>Handler</type><searchRequest><searchParams>"
                + "<NameValuePair><key>fl</key><value>id</value></NameValuePair><NameValuePair><key>q</key><value>*:*</value></NameValuePair></searchParams></searchRequest></DataSourcesEngineExportRequest>"), "<name>(\\w+)</name>").Groups[1].Value;
            // Polls at most 50 times. The sleep sits in the for iterator, so it runs after every
            // attempt, giving roughly five seconds in all. The loop stops as soon as the status
            // text contains "rows".
            string status = string.Empty;
            for (int i = 0; i < 50 && !status.Contains("rows"); i++, System.Threading.Thread.Sleep(100))
                status = TestHost.Post("/ExportHandler/getExportStatus", "<DataSourcesEngineExportRequest><handlerId>7311</handlerId><token>" + token + "</token></DataSourcesEngineExportRequest>");
            // Two rows, not three: the view's fq=kind:memo filter applies to the export as well,
            // leaving m1 and m2.
            Assert.Contains("\"rows\":2", status);
        }

        [Fact]
        public void SchemaFieldsAreUpdatedReadBackAndDeleted()
        {
            DataSource(7401, "DC_schema_7401");
            // Template for one schema field: {0} is the field name and {1} its type; both fields
            // are indexed and stored.
            const string field = "<CVSchemaField><fieldName>{0}</fieldName><type>{1}</type><indexed>true</indexed><stored>true</stored></CVSchemaField>";
            // Adds owner as string and size as plong to data source 7401 in a single UpdateSchema
            // call.
            string updated = TestHost.Post("/SchemaConfigHandler/UpdateSchema", "<ManageSchemaReq><datasourceId>7401</datasourceId><schema><schemaFields>"
                + string.Format(field, "owner", "string") + string.Format(field, "size", "plong") + "</schemaFields></schema></ManageSchemaReq>");
            Assert.Contains("<errorCode>0</errorCode>", updated);
            const string get = "<DataSourcesEngineSchemaRequest><datasourceId>7401</datasourceId><fieldName>{0}</fieldName></DataSourcesEngineSchemaRequest>";
            // An empty fieldName in the get template asks for the whole schema; the response must
            // list owner and the plong type of size.
            string schema = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", string.Format(get, ""));
            Assert.Contains("<fieldName>owner</fieldName>", schema);
            Assert.Contains("<type>plong</type>", schema);
            // The view's invariantParams restrict fl to owner. The handler-level schema query
            // below must therefore list owner but not size.
            WebDbStore.Insert("searchView", "SearchViewId", 7411, "DataSourceId", 7401, "SearchViewName", "owners", "Status", 1, "OwnerUserId", 1, "DataSourceType", "INDEXING_V2_DATASOURCE",
                "ViewInfo", "{\"inputHandler\":{\"invariantParams\":{\"fl\":[\"owner\"]}}}");
            string handler = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForHandler", "<DataSourcesEngineSchemaRequest><handlerId>7411</handlerId></DataSourcesEngineSchemaRequest>");
            Assert.Contains("<fieldName>owner</fieldName>", handler);
            Assert.DoesNotContain("<fieldName>size</fieldName>", handler);
            // Adds a field type from name/value pairs (format yyyyMMdd, type date). The read-back
            // at the next assert shows the format under fieldTypes.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SchemaConfigHandler/UpdateSchemaAddFieldType", "<DataSourcesEngineSchemaRequest><datasourceId>7401</datasourceId><fieldTypes><nameValuePairsLst>"
                + "<ArrayOfNameValuePair><NameValuePair><key>format</key><value>yyyyMMdd</value></NameValuePair><NameValuePair><key>type</key><value>date</value></NameValuePair></ArrayOfNameValuePair>"
                + "</nameValuePairsLst></fieldTypes></DataSourcesEngineSchemaRequest>"));
            Assert.Contains("<fieldTypes><string>yyyyMMdd</string></fieldTypes>", TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", string.Format(get, "")));
            // Exact text and code 2 that a caller without permission on the data source receives.
            const string refused = "<errLogMessage>User may not have permission on this datasource</errLogMessage><errorCode>2</errorCode>";
            // Local helper that sends the request with a different authorization header value
            // through TestHost.Send and returns the body as a string. The plain Post calls do not
            // pass this header.
            string reviewer(string path, string xml) => TestHost.Send(path, "QSDK tok-reviewer-2", xml).Content.ReadAsStringAsync().Result;
            // Both the delete and the schema update are refused for that header. The successful
            // delete right after proves owner was still present.
            Assert.Contains(refused, reviewer("/SchemaConfigHandler/DeleteField", string.Format(get, "owner")));
            Assert.Contains(refused, reviewer("/SchemaConfigHandler/UpdateSchema", "<ManageSchemaReq><datasourceId>7401</datasourceId><schema><schemaFields>"
                + string.Format(field, "owner", "plong") + "</schemaFields></schema></ManageSchemaReq>"));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/SchemaConfigHandler/DeleteField", string.Format(get, "owner")));
            schema = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", string.Format(get, ""));
            Assert.DoesNotContain("<fieldName>owner</fieldName>", schema);
            Assert.Contains("<fieldName>size</fieldName>", schema);
            // Deleting owner a second time, after it is gone, no longer reports code 0.
            Assert.DoesNotContain("<errorCode>0</errorCode>", TestHost.Post("/SchemaConfigHandler/DeleteField", string.Format(get, "owner")));
            // A request whose schema element is empty is rejected with code 10617.
            Assert.Contains("<errorCode>10617</errorCode>", TestHost.Post("/SchemaConfigHandler/UpdateSchema", "<ManageSchemaReq><datasourceId>7401</datasourceId><schema /></ManageSchemaReq>"));
            // Cloud 1 has no JDBC drivers, so the response is exactly an empty drivers element.
            Assert.Equal("<GetJDBCDriversResp><drivers /></GetJDBCDriversResp>", TestHost.Post("/SchemaConfigHandler/GetJDBCDrivers", "<DataSourcesEngineSchemaRequest><cloudId>1</cloudId></DataSourcesEngineSchemaRequest>"));
        }

        [Fact]
        public void CollectionsAreCreatedFoundAndDeletedOnTheCloud()
        {
            // Sets the global parameter HardDeleteIndexServerCollection to 1 before any delete.
            // With it set, CollectionExists reports false once DeleteCollection has run.
            WebDbStore.Upsert("globalParam", new object[] { "name", "HardDeleteIndexServerCollection" }, "value", "1");
            // Template for collection requests: {0} is the cloud id and {1} the collection name,
            // left empty for PingCheck.
            const string req = "<DataSourcesEngineCollectionRequest><cloudId>{0}</cloudId><collectionName>{1}</collectionName></DataSourcesEngineCollectionRequest>";
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/CloudAPI/PingCheck", string.Format(req, 1, "")));
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/CloudAPI/CollectionExists", string.Format(req, 1, "coll_7501")));
            Assert.Contains("<status>200</status>", TestHost.Post("/CloudAPI/CreateCollection", string.Format(req, 1, "coll_7501")));
            Assert.Contains("<status>200</status>", TestHost.Post("/CloudAPI/CreateCollection", string.Format(req, 1, "coll_7502")));
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/CloudAPI/CollectionExists", string.Format(req, 1, "coll_7501")));
            // Creating coll_7501 again while it exists does not return status 200.
            Assert.DoesNotContain("<status>200</status>", TestHost.Post("/CloudAPI/CreateCollection", string.Format(req, 1, "coll_7501")));
            Assert.Contains("<status>200</status>", TestHost.Post("/CloudAPI/DeleteCollection", string.Format(req, 1, "coll_7501")));
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/CloudAPI/CollectionExists", string.Format(req, 1, "coll_7501")));
            // Deleting coll_7501 leaves coll_7502 in place.
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/CloudAPI/CollectionExists", string.Format(req, 1, "coll_7502")));
            // Cloud 9999 has no row, so PingCheck answers false for it.
            Assert.Equal("<boolean>false</boolean>", TestHost.Post("/CloudAPI/PingCheck", string.Format(req, 9999, "")));
        }
    
        [Fact]
        public void FederatedSearchRunsOnTheCoresOfItsViews()
        {
            // Makes two data sources on cloud 2 and client 6, each with a view whose id is the
            // data source id plus 10 (7331 and 7332). Each view filters on region:north.
            foreach (int id in new[] { 7321, 7322 })
            {
                WebDbStore.Insert("datasource", "ci_id", id, "ci_name", "DC_fed_" + id, "cloud_id", 2, "ClientId", 6, "actual_core_name", "DC_fed_" + id, "core_name", "DC_fed_" + id,
                    "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.FS, "subclient_type", "FS", "ownerId", 1);
                WebDbStore.Insert("searchView", "SearchViewId", id + 10, "DataSourceId", id, "SearchViewName", "fed" + id, "Status", 1, "OwnerUserId", 1, "ViewInfo", "{\"inputHandler\":{},\"query\":\"fq=region:north\"}");
            }
            // Core 7321 gets one north and one south document; core 7322 gets one north document.
            Index("DC_fed_7321", "[{\"id\":\"o1\",\"region\":\"north\"},{\"id\":\"o2\",\"region\":\"south\"}]");
            Index("DC_fed_7322", "[{\"id\":\"r1\",\"region\":\"north\"}]");
            // Saves a federated search over handlers 7331 and 7332. The new id is read from the
            // JSON reply, where a quote precedes the colon after federateSearchId.
            string fed = System.Text.RegularExpressions.Regex.Match(TestHost.Post("/SearchHandler/saveFederatedInfo", "<DataSourcesJsonRequest><json>{\"federateSearchName\":\"regions\",\"dataSourceId\":7321,"
                + "\"handlerInfos\":[{\"handlerId\":7331},{\"handlerId\":7332}]}</json></DataSourcesJsonRequest>"), "federateSearchId\":(\\d+)").Groups[1].Value;
            // Runs the federated search by its saved id with fl=id, so each returned document
            // holds only its id.
            string found = TestHost.Post("/DCubeSearch/PerformSearch", "<DataSourcesEngineSearchRequest><type>Federated</type><handlerId>" + fed + "</handlerId><handlerName>regions</handlerName><query>q=*:*&amp;fl=id&amp;wt=json</query></DataSourcesEngineSearchRequest>");
            // Two hits come from two cores: o1 from 7321 and r1 from 7322. o2 is dropped by its
            // view's north filter.
            Assert.Contains("\"numFound\":2", found);
            Assert.Contains("{\"id\":\"o1\"}", found);
            Assert.Contains("{\"id\":\"r1\"}", found);
        }

        [Fact]
        public void MetaInfoProbeDescribesTheDataSourceCollection()
        {
            DataSource(7601, "DC_meta_7601");
            Index("DC_meta_7601", "[{\"id\":\"r1\",\"region\":\"north\"},{\"id\":\"r2\",\"amount\":\"5\"}]");
            // Probe template: the URL points nowhere, and {0} fills the datasourceId entry of
            // additionalInfos. When that entry is present, the probe describes the data source's
            // collection instead of contacting the URL.
            const string probe = "<SEGenericMetaInfo><cloudId>1</cloudId><url>jdbc:db://nowhere</url><additionalInfos><nameValues><NameValueMap><name>datasourceId</name><value>{0}</value></NameValueMap></nameValues></additionalInfos></SEGenericMetaInfo>";
            string info = TestHost.Post("/SEMetaInfoHandler/getInfo", string.Format(probe, 7601));
            // The table name is the core name. The columns cover fields from both documents
            // (region from r1, amount from r2), the row count is 2, and north appears as a sample
            // value.
            Assert.Contains("<tableName>DC_meta_7601</tableName>", info);
            Assert.Contains("<columnName>region</columnName>", info);
            Assert.Contains("<columnName>amount</columnName>", info);
            Assert.Contains("<rowsCnt>2</rowsCnt>", info);
            Assert.Contains("<string>north</string>", info);
            // An unknown data source id (7699) yields an error code in the response.
            Assert.Contains("<errorCode>", TestHost.Post("/SEMetaInfoHandler/getInfo", string.Format(probe, 7699)));
            // Without the datasourceId entry, the probe tries the URL and its error message names
            // that URL.
            Assert.Contains("Repository not reachable: jdbc:db://nowhere", TestHost.Post("/SEMetaInfoHandler/getInfo", "<SEGenericMetaInfo><cloudId>1</cloudId><url>jdbc:db://nowhere</url></SEGenericMetaInfo>"));
            // Cloud 9999 has no row and yields code 10553.
            Assert.Contains("<errorCode>10553</errorCode>", TestHost.Post("/SEMetaInfoHandler/getInfo", "<SEGenericMetaInfo><cloudId>9999</cloudId></SEGenericMetaInfo>"));
        }

        [Fact]
        public void RemoteCommcellsComeWithTheWebconsoleUrlOfTheirDatabase()
        {
            // The east row has SQL access info and a webconsole URL ending in "applications/". The
            // west row, inserted next, has no SQL access info.
            WebDbStore.Insert("commcell", "iID", 7701, "iClientId", 77, "vcCommcellAlias", "east", "vcCCHostName", "cs-east", "vcSqlInstance", "COMMVAULT", "vcSqlAccessInfo", "sa:pw1",
                "webconsoleUrl", "http://cs-east/webconsole/applications/");
            WebDbStore.Insert("commcell", "iID", 7702, "iClientId", 78, "vcCommcellAlias", "west", "vcCCHostName", "cs-west", "vcSqlInstance", "COMMVAULT",
                "webconsoleUrl", "http://cs-west/webconsole/");
            // Template: {0} is the commcell id and {1} the includeBasicInfo flag.
            const string req = "<DataSourcesEngineCommcellRequest><commcellId>{0}</commcellId><includeBasicInfo>{1}</includeBasicInfo></DataSourcesEngineCommcellRequest>";
            string one = TestHost.Post("/SECommcellHandler/GetSECommcell", string.Format(req, 7701, "false"));
            Assert.Contains("<CCHostName>cs-east</CCHostName>", one);
            // A lookup by id 7701 returns only east; nothing from the west row appears.
            Assert.DoesNotContain("west", one);
            // With includeBasicInfo true, the host name element is left out of the response.
            Assert.DoesNotContain("<CCHostName>", TestHost.Post("/SECommcellHandler/GetSECommcell", string.Format(req, 7701, "true")));
            // Commcell id 0 lists every commcell row.
            string all = TestHost.Post("/SECommcellHandler/GetSECommcellWithWebconsoleUrl", string.Format(req, 0, "false"));
            // East's URL comes back trimmed to ".../webconsole/", without the "applications/"
            // tail. The listing also gives zero flags, port, registration and id.
            Assert.Contains("<aliasName>east</aliasName><flags>0</flags><ProxyPortNumber>0</ProxyPortNumber><RemoteRegistered>0</RemoteRegistered><CommcellId>0</CommcellId><WebconsoleUrl>http://cs-east/webconsole/</WebconsoleUrl>", all);
            Assert.Contains("<aliasName>west</aliasName>", all);
            // West is listed by alias, but its webconsole URL does not appear.
            Assert.DoesNotContain("http://cs-west", all);
        }
    
        [Fact]
        public void MultiNodeRoutesGiveTheShardUrlsOfTheirNodes()
        {
            // Data source 7801 plays the multi-node (federated) data source that the routes belong
            // to.
            DataSource(7801, "DC_fed_7801");
            // Route entry template: core name, member data source id, node host name and port.
            const string entry = "<SEDataSourceRouteEntry><coreName>{0}</coreName><datasourceId>{1}</datasourceId><routeNode><clientEntity><hostName>{2}</hostName></clientEntity><portNumber>{3}</portNumber></routeNode></SEDataSourceRouteEntry>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/DataSourceRoutesHandler/CreateRoutes", "<SEDataSourceRoutesFDS><federatedDataSourceId>7801</federatedDataSourceId><entries>"
                + string.Format(entry, "shard_a", 7802, "node1", 20000) + string.Format(entry, "shard_b", 7803, "node2", 20001) + "</entries></SEDataSourceRoutesFDS>"));
            Assert.Contains("<coreName>shard_b</coreName>", TestHost.Post("/DataSourceRoutesHandler/GetRoutes", "<SEGetDataSourceRoutesReq><federatedDataSourceId>7801</federatedDataSourceId></SEGetDataSourceRoutesReq>"));
            // One URL per route in creation order, built as host:port/solr/core. For example,
            // node1, 20000 and shard_a give node1:20000/solr/shard_a.
            Assert.Equal("<ArrayOfString><string>node1:20000/solr/shard_a</string><string>node2:20001/solr/shard_b</string></ArrayOfString>",
                TestHost.Post("/DataSourceRoutesHandler/GetShardSolrUrls", "<DataSourcesEngineRoutesRequest><multinodeDsId>7801</multinodeDsId></DataSourcesEngineRoutesRequest>"));
            // A multi-node id with no routes gives an empty array rather than an error.
            Assert.Equal("<ArrayOfString />", TestHost.Post("/DataSourceRoutesHandler/GetShardSolrUrls", "<DataSourcesEngineRoutesRequest><multinodeDsId>7899</multinodeDsId></DataSourcesEngineRoutesRequest>"));
            // Creating routes for federated data source 7899, which has no row, is rejected with
            // code 9402.
            Assert.Contains("<errorCode>9402</errorCode>", TestHost.Post("/DataSourceRoutesHandler/CreateRoutes", "<SEDataSourceRoutesFDS><federatedDataSourceId>7899</federatedDataSourceId><entries>" + string.Format(entry, "shard_c", 7804, "node3", 20002) + "</entries></SEDataSourceRoutesFDS>"));
        }
    
        [Fact]
        public void CloudSchemaEditsReachTheCollectionSchema()
        {
            DataSource(7901, "DC_cs_7901");
            // Creates a collection named after the data source's core on cloud 1, which gives the
            // schema edits below a collection to apply to.
            TestHost.Post("/CloudAPI/CreateCollection", "<DataSourcesEngineCollectionRequest><cloudId>1</cloudId><collectionName>DC_cs_7901</collectionName></DataSourcesEngineCollectionRequest>");
            // Field edit template: name, operation (ADD or DELETE) and datatype, with the
            // Searchable and ShowInResults features.
            const string field = "<FieldObject><fieldName>{0}</fieldName><operation>{1}</operation><datatype>{2}</datatype><features>Searchable ShowInResults</features></FieldObject>";
            const string edit = "<SchemaRequest><datasourceId>7901</datasourceId><fieldObjects>{0}</fieldObjects></SchemaRequest>";
            // Adds invoice_no as Long and vendor as String in one request; a success response
            // carries no errorCode element.
            string added = TestHost.Post("/CloudSchemaManager/UpdateSchema", string.Format(edit, string.Format(field, "invoice_no", "ADD", "Long") + string.Format(field, "vendor", "ADD", "String")));
            Assert.DoesNotContain("<errorCode>", added);
            const string get = "<DataSourcesEngineSchemaRequest><datasourceId>7901</datasourceId></DataSourcesEngineSchemaRequest>";
            string schema = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", get);
            // The Long datatype appears in the schema as plong, and the field is indexed.
            Assert.Contains("<fieldName>invoice_no</fieldName><indexed>true</indexed>", schema);
            Assert.Contains("<type>plong</type>", schema);
            Assert.Contains("<fieldName>vendor</fieldName>", schema);
            // Adding vendor a second time is rejected with code 12605.
            Assert.Contains("<errorCode>12605</errorCode>", TestHost.Post("/CloudSchemaManager/UpdateSchema", string.Format(edit, string.Format(field, "vendor", "ADD", "String"))));
            // The delete's reply is not checked; the next read of the schema confirms vendor is
            // gone while invoice_no stays.
            TestHost.Post("/CloudSchemaManager/UpdateSchema", string.Format(edit, string.Format(field, "vendor", "DELETE", "String")));
            schema = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", get);
            Assert.DoesNotContain("vendor", schema);
            Assert.Contains("invoice_no", schema);
            // A request with no data source and no field objects gets code 1001.
            Assert.Contains("<errorCode>1001</errorCode>", TestHost.Post("/CloudSchemaManager/UpdateSchema", "<SchemaRequest />"));
            // Doubled braces are string.Format escapes for literal JSON braces; {0} is the data
            // source id. The request adds a USER_PROPERTY named maxRows with value 500.
            const string config = "<DataSourcesJsonRequest><json>{{\"datasourceId\":{0},\"requestWrapper\":{{\"propertiesRequest\":[{{\"componentInfo\":{{\"name\":\"maxRows\",\"value\":\"500\"}},\"configPropertyType\":\"USER_PROPERTY\",\"operationType\":\"ADD\"}}]}}}}</json></DataSourcesJsonRequest>";
            Assert.Contains("\"httpErrorCode\":200,\"error\":null", TestHost.Post("/CloudSchemaManager/UpdateConfig", string.Format(config, 7901)));
            // Data source 7999 has no row, so the JSON reply carries an errorCode.
            Assert.Contains("\"errorCode\":", TestHost.Post("/CloudSchemaManager/UpdateConfig", string.Format(config, 7999)));
        }
    
        [Fact]
        public void SchemaSyncAppliesTheTemplateOfTheSourceType()
        {
            // 7951 gets an owner and the sourcetype FS and subsourcetype SUBSOURCE_NONE
            // properties, plus a collection. 7952 gets none of these.
            DataSource(7951, "DC_sync_7951");
            WebDbStore.Update("datasource", new object[] { "ci_id", 7951 }, "ownerId", 1);
            WebDbStore.Insert("datasourceProp", "datasourceId", 7951, "name", "sourcetype", "value", "FS");
            WebDbStore.Insert("datasourceProp", "datasourceId", 7951, "name", "subsourcetype", "value", "SUBSOURCE_NONE");
            DataSource(7952, "DC_sync_7952");
            TestHost.Post("/CloudAPI/CreateCollection", "<DataSourcesEngineCollectionRequest><cloudId>1</cloudId><collectionName>DC_sync_7951</collectionName></DataSourcesEngineCollectionRequest>");
            // forceSync true makes the sync apply the template for the FS source type. The fields
            // Size and DocumentType then appear in the stored schema.
            string synced = TestHost.Post("/CloudSchemaManager/SyncSchemaInfo", "<DataSourcesEngineSchemaRequest><datasourceId>7951</datasourceId><forceSync>true</forceSync></DataSourcesEngineSchemaRequest>");
            Assert.Equal("<ErrorInfo><errorCode>0</errorCode></ErrorInfo>", synced);
            string schema = TestHost.Post("/SchemaConfigHandler/GetSchemaFieldForDataSource", "<DataSourcesEngineSchemaRequest><datasourceId>7951</datasourceId></DataSourcesEngineSchemaRequest>");
            Assert.Contains("<fieldName>Size</fieldName><indexed>true</indexed><multiValued>false</multiValued>", schema);
            Assert.Contains("<fieldName>DocumentType</fieldName>", schema);
            // GetSchema answers in JSON, where the synced Size field appears as a key.
            Assert.Contains("\"Size\":", TestHost.Post("/CloudSchemaManager/GetSchema", "<DataSourcesEngineSchemaRequest><datasourceId>7951</datasourceId></DataSourcesEngineSchemaRequest>"));
            // 7952, with no properties, no collection and no forceSync, fails with code 10640.
            Assert.Contains("<errorCode>10640</errorCode>", TestHost.Post("/CloudSchemaManager/SyncSchemaInfo", "<DataSourcesEngineSchemaRequest><datasourceId>7952</datasourceId></DataSourcesEngineSchemaRequest>"));
            // A file-system cube keeps its component id the string that the component GUIDs are.
            DataSource(7953, "DC_sync_7953");
            WebDbStore.Update("datasource", new object[] { "ci_id", 7953 }, "ownerId", 1);
            WebDbStore.Insert("datasourceProp", "datasourceId", 7953, "name", "sourcetype", "value", "DATACUBE");
            WebDbStore.Insert("datasourceProp", "datasourceId", 7953, "name", "subsourcetype", "value", "DataCubeFSDefaultImpl");
            TestHost.Post("/CloudAPI/CreateCollection",
                "<DataSourcesEngineCollectionRequest><cloudId>1</cloudId><collectionName>DC_sync_7953</collectionName></DataSourcesEngineCollectionRequest>");
            const string cube = "<DataSourcesEngineSchemaRequest><datasourceId>7953</datasourceId><forceSync>true</forceSync></DataSourcesEngineSchemaRequest>";
            Assert.Equal("<ErrorInfo><errorCode>0</errorCode></ErrorInfo>", TestHost.Post("/CloudSchemaManager/SyncSchemaInfo", cube));
            // The DATACUBE/DataCubeFSDefaultImpl template gives IdxComponentId the type string.
            Assert.Contains("\"Name\":\"IdxComponentId\",\"Type\":\"string\"", TestHost.Post("/CloudSchemaManager/GetSchema", cube));
        }
    
        [Fact]
        public void PushedDataLandsInTheDataSourceCore()
        {
            DataSource(8001, "DC_push_8001");
            // Only 8001 gets Permission_SetIds "0". 8002, which lacks it, is refused below with
            // code 10627.
            WebDbStore.Update("datasource", new object[] { "ci_id", 8001 }, "Permission_SetIds", "0");
            DataSource(8002, "DC_push_8002");
            // Push template: {0} is the data source id and {1} the payload. enablehardcommit=true
            // makes the pushed documents visible to the direct select that follows.
            const string push = "<DataSourcesEnginePostRequest><datasourceId>{0}</datasourceId><data>{1}</data><queryParams>enablehardcommit=true</queryParams></DataSourcesEnginePostRequest>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/PostDataHandler/PostJSONData", string.Format(push, 8001, "[{\"id\":\"p1\",\"city\":\"Oslo\"},{\"id\":\"p2\",\"city\":\"Rome\"}]")));
            // SecurityElement.Escape turns the XML payload's angle brackets and quotes into
            // entities, so the payload fits inside the <data> element.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/PostDataHandler/PostXMLData", string.Format(push, 8001,
                System.Security.SecurityElement.Escape("<add><doc><field name=\"id\">p3</field><field name=\"city\">Lima</field></doc></add>"))));
            // The CSV value "Quito, EC" is quoted, so its comma stays inside one field instead of
            // splitting the row.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/PostDataHandler/PostCSVData", string.Format(push, 8001, "id,city\nc1,\"Quito, EC\"\nc2,Kyiv")));
            string found = engine.GetStringAsync(Engine("DC_push_8001/select?q=*:*&wt=json")).Result;
            // Five documents: two from JSON, one from XML and two from CSV.
            Assert.Contains("\"numFound\":5", found);
            Assert.Contains("Quito, EC", found);
            Assert.Contains("Lima", found);
            Assert.Contains("<errorCode>10627</errorCode>", TestHost.Post("/PostDataHandler/PostJSONData", string.Format(push, 8002, "[{\"id\":\"x\"}]")));
            // Data source id 0 is refused with the same code 10627.
            Assert.Contains("<errorCode>10627</errorCode>", TestHost.Post("/PostDataHandler/PostCSVData", string.Format(push, 0, "id\nx")));
        }
    
        [Fact]
        public void IndexServerCloudIsCreatedWithItsPseudoClientAndDeleted()
        {
            string dataDir = System.IO.Path.Combine(TestSettings.Folder, "idx_8101");
            // Registers client 8105 at the test's own index-server port so the new cloud's node is
            // reachable.
            WebDbStore.Insert("client", "id", 8105, "name", "node8105", "hostName", "127.0.0.1", "port", com.pelvevel.biz.host.Program.IndexServer.Port);
            // Creates an analytics index-server cloud with its data location, one node (client
            // 8105) and pool cloud 3.
            string created = TestHost.Post("/CloudConfigurationFactory/UpdateCloudInfo", "<CloudInfo><type>CV_SERVERTYPE_ANALYTICS_INDEX_SERVER</type><opType>CREATE</opType>"
                + "<cloudInfoEntity><cloudName>idx_8101</cloudName><cloudDisplayName>Index 8101</cloudDisplayName></cloudInfoEntity><cloudMetaInfos><NameValueMap><name>INDEXLOCATION</name><value>" + dataDir + "</value></NameValueMap></cloudMetaInfos>"
                + "<cloudNodes><CloudNodeInfo><opType>CREATE</opType><nodeClientEntity><clientId>8105</clientId></nodeClientEntity></CloudNodeInfo></cloudNodes><solrCloudInfo><cloudPoolInfo><cloudId>3</cloudId></cloudPoolInfo></solrCloudInfo></CloudInfo>");
            // Reads the new cloud id from the reply; it must be above 1. The reply text is passed
            // as the assert message for diagnosis.
            int cloudId = int.Parse(System.Text.RegularExpressions.Regex.Match(created, "<cloudId>(\\d+)</cloudId>").Groups[1].Value);
            Assert.True(cloudId > 1, created);
            // The client row named after the display name "Index 8101" must be the cloud's pseudo
            // client.
            Assert.Equal(WebDbStore.Value("client", "id", "name", "Index 8101"), WebDbStore.Value("cloud", "pseudoClientId", "cloudId", cloudId));
            Assert.True(System.IO.Directory.Exists(dataDir));
            // Zero error codes are removed first, so any remaining errorCode element means a
            // nonzero code was returned.
            Assert.DoesNotContain("<errorCode>", created.Replace("<errorCode>0</errorCode>", ""));
            // Reloads the engine information so the new cloud is known before PingCheck is sent.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
            Assert.Equal("<boolean>true</boolean>", TestHost.Post("/CloudAPI/PingCheck", "<DataSourcesEngineCollectionRequest><cloudId>" + cloudId + "</cloudId></DataSourcesEngineCollectionRequest>"));
            // The EDGE Drive role's collections go with the role, and again with the cloud.
            WebDbStore.Upsert("globalParam", new object[] { "name", "HardDeleteIndexServerCollection" }, "value", "1");
            string role = "<RoleOperation><cloudId>" + cloudId + "</cloudId><roles><RoleBasedInfo><operationType>{0}</operationType><roleId>7</roleId></RoleBasedInfo></roles></RoleOperation>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, "ADD")));
            // The edge core's actual name is looked up from its collection row, because the core
            // is found on the index server by that name.
            string edge = WebDbStore.Value("collection", "actualCoreName", "coreName", "edge_idx_8101");
            // GetCore is called with false here, and the Null asserts show it returns null for a
            // core that is absent. At the crawler test, true is passed to make a core.
            Assert.NotNull(com.pelvevel.biz.host.Program.IndexServer.GetCore(edge, false));
            Assert.NotNull(com.pelvevel.biz.host.Program.IndexServer.GetCore("datasourceinfo_idx_8101", false));
            // Deleting the role removes its edge core. Adding the role again below gives a new
            // actual name, which is read again from the collection row.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, "DELETE")));
            Assert.Null(com.pelvevel.biz.host.Program.IndexServer.GetCore(edge, false));
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, "ADD")));
            edge = WebDbStore.Value("collection", "actualCoreName", "coreName", "edge_idx_8101");
            Assert.NotNull(com.pelvevel.biz.host.Program.IndexServer.GetCore(edge, false));
            // Adds client 4 as a node of the cloud; success shows up as an indexServer row for
            // that cloud and client.
            string node = "<NodeOperation><cloudId>" + cloudId + "</cloudId><nodes><CloudNodeInfo><opType>ADD</opType><nodeClientEntity><clientId>4</clientId>"
                + "</nodeClientEntity></CloudNodeInfo></nodes></NodeOperation>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateNodeOperation", node));
            Assert.NotNull(WebDbStore.Find("indexServer", "cloudId", cloudId, "clientId", 4));
            // Deleting the cloud removes its row along with the edge and datasourceinfo cores.
            string deleted = TestHost.Post("/CloudConfigurationFactory/UpdateCloudInfo", "<CloudInfo><type>CV_SERVERTYPE_ANALYTICS_INDEX_SERVER</type><opType>DELETE</opType>"
                + "<cloudInfoEntity><cloudId>" + cloudId + "</cloudId><cloudName>idx_8101</cloudName></cloudInfoEntity></CloudInfo>");
            Assert.DoesNotContain("<errorCode>", deleted);
            Assert.Null(WebDbStore.Find("cloud", "cloudId", cloudId));
            Assert.Null(com.pelvevel.biz.host.Program.IndexServer.GetCore(edge, false));
            Assert.Null(com.pelvevel.biz.host.Program.IndexServer.GetCore("datasourceinfo_idx_8101", false));
            // A cloud name of only % characters is rejected.
            Assert.Contains("doesn't have any valid characters", TestHost.Post("/CloudConfigurationFactory/UpdateCloudInfo",
                "<CloudInfo><type>CV_SERVERTYPE_ANALYTICS_INDEX_SERVER</type><opType>CREATE</opType><cloudInfoEntity><cloudName>%%%</cloudName></cloudInfoEntity><solrCloudInfo><cloudPoolInfo><cloudId>3</cloudId></cloudPoolInfo></solrCloudInfo></CloudInfo>"));
            // A create request without pool information is rejected.
            Assert.Contains("required index serve pool information", TestHost.Post("/CloudConfigurationFactory/UpdateCloudInfo",
                "<CloudInfo><type>CV_SERVERTYPE_ANALYTICS_INDEX_SERVER</type><opType>CREATE</opType><cloudInfoEntity><cloudName>idx_8102</cloudName></cloudInfoEntity></CloudInfo>"));
        }
    
        [Fact]
        public void StatusSyncRecordsTheDocumentCountOfEachDataSourceCore()
        {
            DataSource(8251, "DC_stat_8251");
            DataSource(8252, "DC_stat_8252");
            Index("DC_stat_8251", "[{\"id\":\"s1\"},{\"id\":\"s2\"},{\"id\":\"s3\"}]");
            Index("DC_stat_8252", "[{\"id\":\"t1\"}]");
            // 8253's core name was never indexed, so status sync records no statusinfo for it. The
            // other two record their document counts, 3 and 1.
            DataSource(8253, "DC_stat_8253_missing");
            // The whole reply is exactly the OK status element.
            Assert.Equal("<HttpStatusCode>OK</HttpStatusCode>", TestHost.Post("/DatasourceStatusSync/StatusSync", "<DataSourcesEngineSyncRequest />"));
            Assert.Contains("TotalDocs=\"3\"", WebDbStore.Value("datasourceProp", "value", "datasourceId", "8251", "name", "statusinfo"));
            Assert.Contains("TotalDocs=\"1\"", WebDbStore.Value("datasourceProp", "value", "datasourceId", "8252", "name", "statusinfo"));
            Assert.Null(WebDbStore.Value("datasourceProp", "value", "datasourceId", "8253", "name", "statusinfo"));
        }
    
        [Fact]
        public void CrawlerPackageCarriesTheWebconsoleInItsConfiguration()
        {
            DataSource(8301, "DC_crawl_8301");
            // Download template: {0} is the data source id. The webconsole URL given here must
            // show up in the package's config.ini.
            const string req = "<DataSourcesEngineDownloadRequest><type>File</type><datasourceId>{0}</datasourceId><webconsoleUrl>http://cs8301/webconsole/</webconsoleUrl></DataSourcesEngineDownloadRequest>";
            // A data source the index server does not hold: its config.ini can't be fetched, so no package is made.
            string rowOnly = TestHost.Post("/DCubeDownloadCrawler/DoDownload", string.Format(req, 8301));
            // The data source row exists but its core is not on the index server, so fetching
            // config.ini fails with a 404 and no success code is returned.
            Assert.Contains("(404)", rowOnly);
            Assert.DoesNotContain("<errorCode>0</errorCode>", rowOnly);
            // Makes core DC_crawl_8302 on the index server (true here) and records it as
            // collection 8302. CreateDatasource then ties a new data source to that core.
            com.pelvevel.biz.host.Program.IndexServer.GetCore("DC_crawl_8302", true);
            WebDbStore.Insert("collection", "coreId", 8302, "coreName", "DC_crawl_8302", "actualCoreName", "DC_crawl_8302", "cloudId", "1",
                "clientId", "3");
            string created = TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>8302</coreId><dataSource>"
                + "<datasourceName>crawl8302</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource>"
                + "<collectionReq><ciserver><cloudID>1</cloudID></ciserver></collectionReq></CreateDataSourceReq>");
            // The new data source id is read from the reply and used both for the download and in
            // the config.ini check.
            string id = System.Text.RegularExpressions.Regex.Match(created, "<datasourceId>(\\d+)</datasourceId>").Groups[1].Value;
            string packed = TestHost.Post("/DCubeDownloadCrawler/DoDownload", string.Format(req, id));
            // A successful download returns code 0, and errLogMessage carries a 36-character GUID
            // of hex digits and hyphens.
            Assert.Matches("<errLogMessage>[0-9a-f-]{36}</errLogMessage><errorCode>0</errorCode>", packed);
            // Exactly one package file must exist under the restore folder's DataCubeFsCrawler
            // tree; Single throws on none or several. The file is opened as a zip archive despite
            // its exe extension.
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(System.IO.Directory.GetFiles(System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), "DataCubeFsCrawler"),
                "CvFileCrawler-*.exe", System.IO.SearchOption.AllDirectories).Single()))
            {
                string config = new System.IO.StreamReader(zip.GetEntry("config.ini").Open()).ReadToEnd();
                Assert.Contains("WebconsoleUrl=http://cs8301/webconsole/", config);
                Assert.Contains("datasourceId=" + id, config);
                Assert.NotNull(zip.GetEntry("fscrawler.exe"));
                Assert.NotNull(zip.GetEntry("setup.exe"));
            }
            // An id with no data-source row gives the invalid-datasource message, and id 0 also
            // gets no success code.
            string unknown = TestHost.Post("/DCubeDownloadCrawler/DoDownload", string.Format(req, 8399));
            Assert.Contains("Invalid datasource information provided", unknown);
            Assert.DoesNotContain("<errorCode>0</errorCode>", unknown);
            Assert.DoesNotContain("<errorCode>0</errorCode>", TestHost.Post("/DCubeDownloadCrawler/DoDownload", string.Format(req, 0)));
        }
    
        [Fact]
        public void CollectionOfAnExistingCoreIsRecordedAndListed()
        {
            // The core exists on the index server before the collection is created, holding one
            // document.
            Index("coll_8401", "[{\"id\":\"k1\"}]");
            // Collection template for cloud 2 and client 6 with attribute 3; {0} is the collection
            // name.
            const string req = "<DataSourcesEngineCollectionRequest><dsType>FS</dsType><collection><attribute>3</attribute><ciserver><cloudID>2</cloudID><clientId>6</clientId></ciserver><collectionName>{0}</collectionName></collection></DataSourcesEngineCollectionRequest>";
            string created = TestHost.Post("/CollectionHandler/CreateCollection", string.Format(req, "coll_8401"));
            Assert.Contains("<computedCoreName>coll_8401</computedCoreName>", created);
            // Adds a SEDS_DATABASE data source on the core id the create reply returned.
            TestHost.Post("/DatasourceHandler/CreateDatasource", "<CreateDataSourceReq><coreId>" + System.Text.RegularExpressions.Regex.Match(created, "<coreId>(\\d+)</coreId>").Groups[1].Value
                + "</coreId><dataSource><datasourceName>stats8401</datasourceName><datasourceType>SEDS_DATABASE</datasourceType></dataSource><collectionReq><ciserver><cloudID>2</cloudID></ciserver></collectionReq></CreateDataSourceReq>");
            Index("coll_8403", "[{\"id\":\"k2\"},{\"id\":\"k3\"}]");
            // A second SEDS_DATABASE data source on cloud 2, over a core holding two documents.
            WebDbStore.Insert("datasource", "ci_id", 8403, "ci_name", "stats8403", "cloud_id", 2, "ClientId", 6, "actual_core_name", "coll_8403", "core_name", "coll_8403", "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.SEDS_DATABASE, "ownerId", 1);
            // Stats for cloud 2 and SEDS_DATABASE count the two data sources as active, with 1 + 2
            // = 3 documents in total.
            Assert.Contains("<active>2</active><inactive>0</inactive><totalDocs>3</totalDocs>", TestHost.Post("/CollectionHandler/GetEngineStatsInfo", "<DataSourcesEngineCollectionRequest><cloudId>2</cloudId><dsType>SEDS_DATABASE</dsType></DataSourcesEngineCollectionRequest>"));
            // coll_8402 has no core on the index server, so the reply names the collection and the
            // client URL in its error text, and the collection is not listed.
            Assert.Contains("[coll_8402] for client [http://127.0.0.1:", TestHost.Post("/CollectionHandler/CreateCollection", string.Format(req, "coll_8402")));
            string listed = TestHost.Post("/CollectionHandler/GetCollections", "<DataSourcesEngineCollectionRequest />");
            Assert.Contains("<coreName>coll_8401</coreName>", listed);
            Assert.DoesNotContain("coll_8402", listed);
        }
    
        [Fact]
        public void LegacyCloudChecksTheRoleAndNodeItIsGiven()
        {
            // Legacy cloud template: {0} is the client id and {1} the role id.
            const string req = "<DataSourcesEngineLegacyCloudRequest><clientId>{0}</clientId><roleId>{1}</roleId><indexPath>/tmp/idx</indexPath></DataSourcesEngineLegacyCloudRequest>";
            // Role 0 is rejected with code 12751 and a message naming the role.
            Assert.Contains("<errorCode>12751</errorCode><errorMessage>Invalid RoleId [0]</errorMessage>", TestHost.Post("/CloudUtils/CreateLegacyCloud", string.Format(req, 4, 0)));
            // Client 0 is rejected with code 12742.
            Assert.Contains("<errorCode>12742</errorCode>", TestHost.Post("/CloudUtils/CreateLegacyCloud", string.Format(req, 0, 1)));
            WebDbStore.Insert("client", "id", 8801, "name", "node8801", "hostName", "127.0.0.1", "packages", "1306;1157");
            WebDbStore.Insert("client", "id", 8802, "name", "node8802", "hostName", "127.0.0.1");
            WebDbStore.Insert("client", "id", 8803, "name", "node8803", "hostName", "127.0.0.1");
            // The instance name is derived from the index-server port, formatted to three digits;
            // for example, port 20003 gives "Instance003".
            WebDbStore.Insert("clientProp", "clientId", 8801, "name", "Galaxy Instance name", "value", "Instance" + (com.pelvevel.biz.host.Program.IndexServer.Port - 20000).ToString("000"));
            // Configures client 8801 with the Data Analytics role. The reply must not report a
            // missing cloud id or pool, and must succeed.
            string configured = TestHost.Post("/CloudUtils/IndexServerConfigure", "<IndexServerInfo><indexServerClients><clientId>8801</clientId></indexServerClients><roleNames><string>Data Analytics</string></roleNames><indexDirectory>/tmp/idx8801</indexDirectory></IndexServerInfo>");
            Assert.DoesNotContain("Cloud Id not supplied", configured);
            Assert.DoesNotContain("SolrCloudPool information not provided", configured);
            Assert.Contains("<errorCode>0</errorCode>", configured);
            // A legacy analytics server on a client of no cloud: a cloud of its own, with no pool.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudUtils/CreateLegacyCloud", string.Format(req, 8802, 1).Replace("</clientId>", "</clientId><portNo>" + com.pelvevel.biz.host.Program.IndexServer.Port + "</portNo>")));
            Assert.NotNull(WebDbStore.Find("cloud", "name", "node8802_AnalyticsServer"));
            // Role 8 is the review set's (CreateLegacyCloudV2, ReviewSetIndexStore.EnableCore): the new cloud serves review sets.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudUtils/CreateLegacyCloud", string.Format(req, 8803, 8).Replace("</clientId>", "</clientId><portNo>" + com.pelvevel.biz.host.Program.IndexServer.Port + "</portNo>")));
            Assert.NotNull(com.pelvevel.biz.common.AnalyticsEngineImpl.GetServers("Review Set", int.Parse(WebDbStore.Value("cloud", "cloudId", "name", "node8803_AnalyticsServer"))));
            // Role 0x11 (virtual machine): its collections' source type is the one DataSourceConfigurationUtil checks.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudUtils/CreateLegacyCloud", string.Format(req, 8802, 17).Replace("</clientId>", "</clientId><portNo>" + com.pelvevel.biz.host.Program.IndexServer.Port + "</portNo>")));
        }

        [Fact]
        public void RolesAreAddedToAnIndexServerAndRefusedByAPool()
        {
            foreach (int id in new[] { 8851, 8852, 8853 })
            {
                // Three clouds with server types 9, 8 and 13, each backed by an indexServer row at
                // the test index server's port.
                WebDbStore.Insert("cloud", "cloudId", id, "name", "rl" + id, "pseudoClientId", id, "serverType", id == 8851 ? 9 : id == 8852 ? 8 : 13, "status", "e_OperationStatus_Success", "dataDirectory", "/tmp/index" + id);
                WebDbStore.Insert("indexServer", "cloudId", id, "clientId", id, "clientName", "rl" + id, "hostName", "127.0.0.1", "url", "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port,
                    "port", com.pelvevel.biz.host.Program.IndexServer.Port, "engineType", 1, "version", "11.36", "status", "e_OperationStatus_Success");
            }
            // Reloads the engine information so the three new clouds are known to the role
            // operations.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
            // Role template: role {1} and role 10 are both added in one request.
            const string role = "<RoleOperation><cloudId>{0}</cloudId><roles><RoleBasedInfo><operationType>ADD</operationType><roleId>{1}</roleId></RoleBasedInfo><RoleBasedInfo><operationType>ADD</operationType><roleId>10</roleId></RoleBasedInfo></roles></RoleOperation>";
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, 8851, 7)));
            // On 8851, roles 7 and 10 give collections whose core names contain edge_rl8851 and
            // fsindex_rl8851, plus a datasourceinfo core.
            Assert.Contains(WebDbStore.Select("collection", "cloudId", "8851"), c => c["coreName"].Contains("edge_rl8851"));
            Assert.Contains(WebDbStore.Select("collection", "cloudId", "8851"), c => c["coreName"].Contains("fsindex_rl8851"));
            Assert.NotNull(com.pelvevel.biz.host.Program.IndexServer.GetCore("datasourceinfo_rl8851", false));
            // A standalone cloud: the data analytics role's collections are templates; the data source information collection is made.
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, 8853, 1).Replace("<RoleBasedInfo><operationType>ADD</operationType><roleId>10</roleId></RoleBasedInfo>", "")));
            Assert.NotNull(com.pelvevel.biz.host.Program.IndexServer.GetCore("datasourceinfo_rl8853", false));
            // On cloud 8852 the same roles are refused with a "not supported" message.
            Assert.Contains("not supported", TestHost.Post("/CloudConfigurationFactory/UpdateRoles", string.Format(role, 8852, 7)));
        }
    
        [Fact]
        public void IndexServerStatsAreSavedPerCore()
        {
            // Core stats_8501 holds two documents, and cloud 8500 with its indexServer row points
            // at the test index server.
            Index("stats_8501", "[{\"id\":\"a\"},{\"id\":\"b\"}]");
            WebDbStore.Insert("indexServer", "cloudId", 8500, "clientId", 8500, "clientName", "stats8500", "hostName", "127.0.0.1", "url", "http://127.0.0.1:" + com.pelvevel.biz.host.Program.IndexServer.Port,
                "port", com.pelvevel.biz.host.Program.IndexServer.Port, "engineType", 1, "version", "11.36", "status", "e_OperationStatus_Success");
            WebDbStore.Insert("cloud", "cloudId", 8500, "name", "stats8500", "pseudoClientId", 8500, "serverType", 13, "status", "e_OperationStatus_Success");
            // Reloads the engine information so the sync can find client 8500.
            com.pelvevel.biz.common.AnalyticsEngineImpl.RefreshEngineInfo(com.pelvevel.biz.common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION);
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/IndexServerStatsSync/SyncIndexServerStats", "<DataSourcesEngineSyncRequest><indexServerClientId>8500</indexServerClientId></DataSourcesEngineSyncRequest>"));
            // The stored stats XML names the core and carries its document count of 2.
            Assert.Contains(WebDbStore.Select("indexServerStats"), r => r["xml"].Contains("<coreName>stats_8501</coreName>") && r["xml"].Contains("<propertyValue>2</propertyValue>"));
            // Client 9999 has no indexServer row, so the sync does not succeed.
            Assert.DoesNotContain("<errorCode>0</errorCode>", TestHost.Post("/IndexServerStatsSync/SyncIndexServerStats", "<DataSourcesEngineSyncRequest><indexServerClientId>9999</indexServerClientId></DataSourcesEngineSyncRequest>"));
        }

        [Fact]
        public void CsvExportIsDownloadedIntoADownloadSet()
        {
            Index("exp_8601", "[{\"id\":\"e1\",\"city\":\"Oslo\"},{\"id\":\"e2\",\"city\":\"Rome\"},{\"id\":\"e3\",\"city\":\"Lima\"}]");
            // Base URL of the index server without the /solr path; the export request carries it
            // as solrUrl.
            string solr = "http://127.0.0.1:" + DM2WebLib.dmConf.GetSetting("IndexServerPort", "");
            // Export template: {0} is the server URL and {1} any extra parameters placed before q.
            const string export = "<DataSourcesEngineExportRequest><solrUrl>{0}</solrUrl><coreName>exp_8601</coreName><searchRequest><searchParams>{1}<NameValuePair><key>q</key><value>*:*</value></NameValuePair></searchParams></searchRequest></DataSourcesEngineExportRequest>";
            string started = TestHost.Post("/ExportHandler/exportCSV", string.Format(export, solr, "<NameValuePair><key>fl</key><value>id,city</value></NameValuePair>"));
            // The token is the name whose value is "starting".
            string token = System.Text.RegularExpressions.Regex.Match(started, "<name>(\\w+)</name><value>starting</value>").Groups[1].Value;
            string status = string.Empty;
            // Polls at most 50 times, 100 ms apart, until the status carries a downloadGuid.
            for (int i = 0; i < 50 && !status.Contains("downloadGuid"); i++, System.Threading.Thread.Sleep(100))
                status = TestHost.Post("/ExportHandler/getExportStatus", "<DataSourcesEngineExportRequest><token>" + token + "</token></DataSourcesEngineExportRequest>");
            Assert.Contains("\"status\":\"finished\"", status);
            // All three documents are exported, with their id and city fields.
            Assert.Contains("\"rows\":3", status);
            Assert.Contains("\"downloadGuid\":", status);
            // The index server's own export status route, asked for this token, answers with text
            // containing Exception.
            Assert.Contains("Exception", engine.GetStringAsync(Engine("rest/DSExportData/exportCSV/status?token=" + token)).Result);
            // Without the fl parameter, the export is rejected with code 10734.
            Assert.Contains("<errorCode>10734</errorCode>", TestHost.Post("/ExportHandler/exportCSV", string.Format(export, solr, "")));
        }
    
        [Fact]
        public void MeteringSyncCountsTheIndexedDocumentsOfEachClient()
        {
            // Collection row marking cv_8701 as a cloud source on cloud 1 and client 3.
            WebDbStore.Insert("collection", "coreId", 8701, "coreName", "cv_8701", "cloudId", 1, "clientId", 3, "sourceType", "eCVCloud", "subSourceType", "eCloudGCP");
            // m1 and m2 belong to client 11; only m1 has ContentIndexingStatus 1, and their sizes
            // are 100 and 50. m3 belongs to client 12 and data source 77, is content indexed, has
            // TotalEntityCount 4 and size 7.
            Index("cv_8701", "[{\"id\":\"m1\",\"DocumentType\":1,\"ClientId\":11,\"ContentIndexingStatus\":1,\"Size\":100,\"timestamp\":\"2026-01-02T00:00:00Z\"},"
                + "{\"id\":\"m2\",\"DocumentType\":1,\"ClientId\":11,\"Size\":50,\"timestamp\":\"2026-01-03T00:00:00Z\"},"
                + "{\"id\":\"m3\",\"DocumentType\":1,\"ClientId\":12,\"data_source\":77,\"ContentIndexingStatus\":1,\"TotalEntityCount\":4,\"Size\":7,\"timestamp\":\"2026-01-04T00:00:00Z\"}]");
            Assert.Contains("<errorCode>0</errorCode>", TestHost.Post("/CvCloudDataMeteringSync/PerformSync", "<DataSourcesEngineSyncRequest />"));
            // Takes the last stats row that mentions cv_8701 and collapses whitespace between
            // tags. This lets the single-line template below match the stored XML.
            string stats = System.Text.RegularExpressions.Regex.Replace(WebDbStore.Select("searchServerDataStats").Last(r => r["xml"].Contains("cv_8701"))["xml"], ">\\s+<", "><");
            // One stat entry: data source id, entity (client) id, property name and value.
            const string stat = "<datasourceId>{0}</datasourceId><entityId>{1}</entityId><entityType>eNullEntity</entityType><propertyName>{2}</propertyName><propertyValue>{3}</propertyValue>";
            Assert.Contains(string.Format(stat, 0, 11, "Total Documents", 2), stats);
            // Only m1 counts as content indexed for client 11.
            Assert.Contains(string.Format(stat, 0, 11, "Successfully Content Indexed Documents", 1), stats);
            // The content-indexed size is m1's 100 alone; m2's 50 is left out because m2 has no
            // indexing status.
            Assert.Contains(string.Format(stat, 0, 11, "Content Indexed File Size", 100), stats);
            Assert.Contains(string.Format(stat, 0, 11, "Documents with entities", 0), stats);
            // m3 counts as one document with entities under data source 77 and client 12, even
            // though its TotalEntityCount is 4.
            Assert.Contains(string.Format(stat, 77, 12, "Documents with entities", 1), stats);
            Assert.Contains(string.Format(stat, 77, 12, "Total File Size", 7), stats);
        }
    }
}
