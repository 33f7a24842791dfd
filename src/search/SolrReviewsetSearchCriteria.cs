/*
 * Builds and runs Solr review-set operations on top of a shared query layer: searches, statistics,
 * document inserts from remote servers, deletes, core removal and atomic tag updates. A search
 * goes through init(CVSearchReq), which stores the request, sets query-layer feature flags, starts
 * the engine over the request's CI servers, loads authorized tag ids and then builds the criteria.
 * Inserts turn ids, archive positions or a stored search into one query plus request parameters
 * (remoteSolrs, metadata, de-dup fields) and send them through a retry loop. searchRequest,
 * QueryLayer and m_servers are instance state reused by later calls, so the init overload that
 * sets them must run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.tags;
using com.pelvevel.biz.helper.tag;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using databrowseMsg;
using Newtonsoft.Json;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using CIServer = DM2ContentIndexingMsg.CIServer;
using CVSearchFilter = DM2ContentIndexingMsg.CVSearchFilter;
using CVSearchGroup = DM2ContentIndexingMsg.CVSearchGroup;
using CVSearchResp = DM2ContentIndexingMsg.CVSearchResp;
using Container = DM2ContentIndexingMsg.Container;
using CvAdvancedSearchGroup = DM2ContentIndexingMsg.CvAdvancedSearchGroup;
using Error = DM2ContentIndexingMsg.Error;
using FacetRequests = databrowseMsg.FacetRequests;
using FieldValue = DM2ContentIndexingMsg.FieldValue;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using SearchType = DM2ContentIndexingMsg.SearchType;
using Value = DM2ContentIndexingMsg.Value;

namespace com.pelvevel.biz.search
{
	public class SolrReviewsetSearchCriteria : SolrBaseSearchCriteria
	{
		public static int ContentIDOrTurboGuidGroupType = 16;

		/// <summary>
		/// Members
		/// </summary>
		protected StringBuilder m_docs;
		/// <summary>
		/// Server list saved by either init overload. GetAppTypeSummary copies it into its own
		/// request, so one of the init overloads must run before that method.
		/// </summary>
		protected List<CIServer> m_servers;

		/// <summary>
		/// True only while a nonzero ThreadSpecific.JobId is set for the current thread; it is
		/// false outside such a job context.
		/// </summary>
		public override bool DropPrunedItemsFromResponse
		{
			get
			{
				return ThreadSpecific.JobId != 0;
			}
		}

		/// <summary>
		/// Order matters: processRequest runs before the request is stored, and the response gets
		/// an empty error list before anything can add to it. PopulateTagsInfo runs before
		/// BuildSearchCriteria, so authorized tag ids are already in ExtendedSearchParameters when
		/// the criteria are built.
		/// </summary>
		internal override void init(CVSearchReq req)
		{
			processRequest(req);

			searchRequest = req;
			searchResponse = new CVSearchResp();
			searchResponse.errList = new List<Error>();

			BuildSearchParameters();
			// Highlighting is on only when a non-empty keyword exists. For example, keyword
			// "contract" gives true, while a missing advSearchGrp or an empty keyword gives false.
			// The other four features are switched off.
			QueryLayer.EnableHighlighting = (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null && !string.IsNullOrEmpty(searchRequest.advSearchGrp.cvSearchKeyword.keyword));
			QueryLayer.EnableLemmatization = false;
			QueryLayer.EnableSimilaritySearch = false;
			QueryLayer.EnableSpellCheck = false;
			QueryLayer.EnableSynonymSearch = false;

			InitSearchEngine(req.listOfCIServer);
			m_servers = req.listOfCIServer;
			PopulateTagsInfo();
			// Cleared before the criteria are built. This class's BuildSecurityCriteria override
			// adds no clause either.
			buildSecurityFilterQuery = false;
			BuildSearchCriteria();
		}

		/// <summary>
		/// Runs only when tag filtering is enabled and the request carries a user guid. The
		/// semicolon list is split without dropping empty entries, so "12;15;" becomes
		/// ["12","15",""]. An empty or whitespace result leaves the parameters untouched; otherwise
		/// any earlier value under the key is replaced.
		/// </summary>
		private void PopulateTagsInfo()
		{
			if (dmSetting.IsEnableTagFiltering() && searchRequest.userInformation != null && !string.IsNullOrEmpty(searchRequest.userInformation.userGuid))
			{
				string filteredTags = new TagHelper().GetTagIDListForUser(searchRequest.userInformation.userGuid);
				if (!string.IsNullOrWhiteSpace(filteredTags))
				{
					QueryLayer.ExtendedSearchParameters[ExtendedParams.EP_TAG_AUTHORIZED_TAGIDS.ToString()] = filteredTags.Split(";".ToCharArray()).ToList();
				}
			}
		}

		/// <summary>
		/// Lighter setup for insert, delete and commit calls that need servers but no search
		/// request; searchRequest is not set here.
		/// </summary>
		internal void init(List<CIServer> servers)
		{
			InitSearchEngine(servers);
			m_servers = servers;
		}

		protected override IQueryLayer CreateQueryLayer()
		{
			return QueryLayerFactory.GetQueryLayer(SearchProvider.SolrProvider, QueryLayerType.ReviewSetType, false, false);
		}

		/// <summary>
		/// Adds review-set fields after the base ones unless the field list is restricted.
		/// "tagHistory" is added only when a query parameter is named exactly "LOAD_TAG_HISTORY";
		/// this match is case-sensitive.
		/// </summary>
		protected override void AddResultFieldNames()
		{
			base.AddResultFieldNames();

			if (restrictedFieldList)
			{
				return;
			}

			QueryLayer.Fields.Add("cloudid");
			QueryLayer.Fields.Add("itemAddedTime");
			QueryLayer.Fields.Add("viewsourceurl");
			QueryLayer.Fields.Add("tagGuid");
			QueryLayer.Fields.Add("uniquehash");

			if (searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null)
			{
				var tagHistoryParams = searchRequest.searchProcessingInfo.queryParams.Any(p => p.param == "LOAD_TAG_HISTORY");
				if (tagHistoryParams)
				{
					QueryLayer.Fields.Add("tagHistory");
				}
			}

		}

		/// <summary>
		/// Requests SIZEINKB statistics grouped by APPTYPE, with a group count of 100, limited to
		/// one container. It goes through GetStatistics, which makes this new request the
		/// instance's searchRequest and rebuilds criteria on the shared query layer. Any exception
		/// is logged and gives a null result.
		/// </summary>
		public CVSearchResp GetAppTypeSummary(int containerId)
		{
			CVSearchResp resp = null;

			try
			{
				var searchReq = new CVSearchReq();
				searchReq.listOfCIServer = m_servers;
				searchReq.facetRequests = new FacetRequests();
				searchReq.facetRequests.statsRequest = new List<StatsInfo>();
				StatsInfo statsAppType = new StatsInfo() { statsField = @"SIZEINKB"};
				statsAppType.statsGroup = new List<StatsGroup>();
				statsAppType.statsGroup.Add(new StatsGroup() { groupName = @"APPTYPE", count = 100 });

				searchReq.facetRequests.statsRequest.Add(statsAppType);

				//Build Constant filter for container id
				FieldValue containerIdFilter = new FieldValue()
				{
					field = @"CONTAINER_ID"
				};
				containerIdFilter.fieldValues = new Value();
				containerIdFilter.fieldValues.values = new List<string>();
				containerIdFilter.fieldValues.values.Add(containerId.ToString());

				CVSearchGroup containerIdFilterGroup = new CVSearchGroup()
				{
					interGroupOP = IRBooleanOperator.IRBOOLEAN_AND,
					//Populate constant filters
					filter = new CVSearchFilter()
				};

				containerIdFilterGroup.filter = new CVSearchFilter();
				containerIdFilterGroup.filter.filters = new List<FieldValue>();
				containerIdFilterGroup.filter.filters.Add(containerIdFilter);

				// advSearchGrp must be non-null, because GetStatistics reads
				// advSearchGrp.cvSearchKeyword without a null check.
				searchReq.advSearchGrp = new CvAdvancedSearchGroup();
				searchReq.advSearchGrp.commonFilter = new List<CVSearchGroup>();
				searchReq.advSearchGrp.commonFilter.Add(containerIdFilterGroup);

				resp = GetStatistics(searchReq);
			}
			catch (Exception exp)
			{
				GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:GetAppTypeSummary", 1, exp);
			}

			return resp;
		}

		/// <summary>
		/// Keeps appending to the same buffer across calls. Two calls give
		/// "&lt;add&gt;&lt;doc&gt;…&lt;/doc&gt;&lt;doc&gt;…&lt;/doc&gt;", where each pair's markup
		/// comes from QueryLayer.BuildUpdateQuery; this method appends no closing tag.
		/// </summary>
		public void PrepareDoc(List<KeyValuePair<string, string>> keyValues)
		{
			if (m_docs == null)
			{
				m_docs = new StringBuilder();
			}

			if (m_docs.Length == 0)
			{
				m_docs.Append(@"<add>");
			}

			m_docs.Append(@"<doc>");
			foreach (var keyValue in keyValues)
			{
				m_docs.Append(QueryLayer.BuildUpdateQuery(keyValue.Key, keyValue.Value));
			}

			m_docs.Append(@"</doc>");
		}

		/// <summary>
		/// Joins ids with ", " exactly as given, with no quoting or escaping. For example,
		/// ["a","b","c"] gives "a, b, c", and an empty sequence gives "".
		/// </summary>
		public string GetSearchItemSelectionCriteria(IEnumerable<string> documentIds)
		{
			StringBuilder selectionCriteria = new StringBuilder();

			foreach (var id in documentIds)
			{
				if (selectionCriteria.Length > 0)
				{
					selectionCriteria.Append(@", ");
				}
				selectionCriteria.Append(id);
			}

			return selectionCriteria.ToString();
		}

		/// <summary>
		/// This API is used only by review sets while creating a new review set either batch job or interactive job
		/// </summary>
		/// <param name="ciServers"></param>
		/// <param name="containerId"></param>
		/// <param name="documentsIds"></param>
		/// <returns></returns>
		internal CVSearchResp InsertDocs(IList<CIServer> ciServers, int containerId, IList<string> documentIds, IList<string> turboGuids, IList<LegacyRestoreData> archFileIdsAndOffsets, int ciCloudId, bool copyContent, bool commit)
		{
			string ciServersUrl = GetCIServersUrlPart(ciServers);

			// Each supplied list becomes one OR clause, and the clauses are then ORed together, so
			// a document matching any id, turbo guid or archive position is selected.
			string documentIdQuery = null, jcGuidQuery = null, afIdAfOfQuery = null;

			var queries = new List<string>();
			int numResultsExpected = 0;
			// The registry value, 300000 ms by default, becomes the base timeout in
			// insertWithRetries, which adds it again on each retry.
			int solrNodeTimout = (int) dmConf.GetWebSearchServerRegistrySettingAsNumber(@"AddItemsToReviewSetTimeout", 300000/* 5 mins */);

			if(documentIds != null)
			{
				documentIdQuery = QueryLayer.BuildQuery(@"CONTENTID", documentIds.ToList(), QueryOperator.QUERY_OPERATOR_OR);
				queries.Add(documentIdQuery);
				// rows is the total number of identifiers supplied, so every match can come back.
				// For example, 3 content ids plus 2 turbo guids gives rows "5".
				numResultsExpected += documentIds.Count;

			}
			if(turboGuids != null)
			{
				jcGuidQuery = QueryLayer.BuildQuery(@"CV_TURBO_GUID", turboGuids.ToList(), QueryOperator.QUERY_OPERATOR_OR);
				queries.Add(jcGuidQuery);
				numResultsExpected += turboGuids.Count;
			}
			if (archFileIdsAndOffsets != null)
			{
				afIdAfOfQuery = BuildAfIdAfOfQuery(archFileIdsAndOffsets);
				queries.Add(afIdAfOfQuery);
				numResultsExpected += archFileIdsAndOffsets.Count;
			}
			string solrQuery = QueryLayer.BuildQuery(queries, QueryOperator.QUERY_OPERATOR_OR);

			List<KeyValuePair<string,string>> requestParams = new List<KeyValuePair<string,string>>();

			// Added first because it can throw when a de-dup field has no Solr mapping; the insert
			// is then abandoned before any request is sent.
			insertDeDupParameterAsNeeded(containerId, requestParams);

			// Comma-joined CI server URLs from GetCIServersUrlPart, naming the servers the
			// documents are read from.
			requestParams.Add(new KeyValuePair<string, string>(@"remoteSolrs", ciServersUrl));
			requestParams.Add(new KeyValuePair<string, string>(@"metadata", GetMetadata(ciCloudId, containerId)));
			requestParams.Add(new KeyValuePair<string, string>(@"rows", numResultsExpected.ToString()));
			requestParams.Add(new KeyValuePair<string, string>(@"fl", @"contentid"));
			// With returnResult "true" the response carries result items, which insertWithRetries
			// counts for its timing log.
			requestParams.Add(new KeyValuePair<string, string>(@"returnResult", @"true"));
			// bool.ToString gives "True"/"False", so ToLower produces the "true"/"false" sent as
			// parameter values.
			requestParams.Add(new KeyValuePair<string, string>(@"commit", commit.ToString().ToLower()));
			requestParams.Add(new KeyValuePair<string, string>(@"withcontent", copyContent.ToString().ToLower()));
			requestParams.Add(AddAllFieldsParam(ciCloudId));

			// For index-server clouds this also replaces QueryLayer.SortFields, which stays set on
			// this instance after the call.
			UpdateParametersForIndexServer(requestParams, ciCloudId);

			CVSearchResp resp = insertWithRetries(solrQuery, requestParams, solrNodeTimout);
			return resp;
		}

		/// <summary>
		/// Does nothing unless the cloud is an index server. It then adds qp.exclude=false and
		/// resets SortFields. Mail plus file support sorts on MODIFIEDTIME, file only on
		/// GLOBAL_TICKS, mail only on EXTRACTING_AT, and neither leaves SortFields empty.
		/// </summary>
		private void UpdateParametersForIndexServer(List<KeyValuePair<string, string>> parameters, int ciCloudId)
		{
			if (IndexServerImpl.IsIndexServer(ciCloudId))
			{
				parameters.Add(new KeyValuePair<string, string>("qp.exclude", "false"));
				bool isMailIngestionSupported = false;
				bool isFileIngestionSupported = false;
				IndexServerImpl.GetIndexSeverRoleProperty(ciCloudId, out isFileIngestionSupported, out isMailIngestionSupported);

				QueryLayer.SortFields = new Dictionary<string, int>();
				if (isMailIngestionSupported && isFileIngestionSupported)
				{
					

					QueryLayer.SortFields["MODIFIEDTIME"] = 1;
					GlobalInitializer.getLogger().DebugLvl("SolrReviewSetSearchCriteria:UpdateParametersForIndexServer", 2, "IndexServer cloud supports both file and email. So sort using mtm");
				}
				else if (isFileIngestionSupported)
				{
					QueryLayer.SortFields["GLOBAL_TICKS"] = 1;
					GlobalInitializer.getLogger().DebugLvl("SolrReviewSetSearchCriteria:UpdateParametersForIndexServer", 2, "IndexServer cloud supports only Files. So sort using ticks");
				}
				else if (isMailIngestionSupported)
				{
					QueryLayer.SortFields["EXTRACTING_AT"] = 1;
					GlobalInitializer.getLogger().DebugLvl("SolrReviewSetSearchCriteria:UpdateParametersForIndexServer", 2, "IndexServer cloud supports only emails . So sort using extractingat");
				}
			}
		}

		/// <summary>
		/// Reads the container's comma-separated de-dup field list and maps each entry to a Solr
		/// field name, without trimming. A mapping that returns its input unchanged (ordinal
		/// compare) counts as unmapped and throws. For example, "from,subject" mapped to "a,b" adds
		/// ddfl="a,b"; a blank list adds nothing.
		/// </summary>
		private void insertDeDupParameterAsNeeded(int containerId, List<KeyValuePair<string, string>> parameters)
		{
			//de-duped field
			string deDupFields = new dmContainer().getDeDupliateFieldsForSet(containerId);
			if (!string.IsNullOrWhiteSpace(deDupFields))
			{
				string[] fields = deDupFields.Split(',');
				if (fields.Length > 0)
				{
					string solrField = null;
					string[] solrFields = new string[fields.Length];
					int count = 0;
					foreach (var eachField in fields)
					{
						solrField = QueryLayer.GetDefaultSolrFieldName(eachField);
						if (string.Compare(solrField, eachField, StringComparison.Ordinal) == 0)
						{
							string log = string.Format(@"Unable to map friendly field to SOLR index field for [{0}]", eachField);
							GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:insertDeDupParameterAsNeeded", 1, log);
							throw new Exception(log);
						}
						solrFields[count++] = solrField;
					}
					
					deDupFields = string.Join(@",", solrFields);
					parameters.Add(new KeyValuePair<string, string>(@"ddfl", deDupFields));
				}
			}
		}


		/// <summary>
		/// There is an issue where we ignoring the fl param and returning all param all the time for index server cloud. THe main 
		/// reason for this is the is_duplicate logic, which uses atomic update while ingesting the duplicate item into index search.
		/// To circumvent this issue we are adding this parameter to the query during restore where it does not do any atomic update
		/// </summary>
		/// <param name="ciCloudId"></param>
		/// <returns></returns>
		private KeyValuePair<string, string> AddAllFieldsParam(int ciCloudId)
		{
			bool allFields = IndexServerImpl.IsIndexServer(ciCloudId);
			return new KeyValuePair<string, string>(@"allFields", allFields.ToString().ToLower());
		}

		/// <summary>
		/// Makes up to three attempts. A null response, a non-empty errList or a
		/// SearchServerException counts as a failure; other exception types propagate to the
		/// caller. With base T the timeouts are T, 2T and 3T; after success or the last failure the
		/// timeout goes back to T. The last response is returned even after failure, so it may be
		/// null or carry errors.
		/// </summary>
		private CVSearchResp insertWithRetries(string finalQuery, List<KeyValuePair<string, string>> parameters, int queryLayerTimeoutInput=0)
		{
			string logFunction = @"SolrReviewsetSearchCriteria::insertWithRetries";
			CVSearchResp resp = null;

			int retries = 0, numDocs = 0;
			// With no positive timeout passed, the query layer's current timeout becomes the base
			// T.
			int queryTimeout = (queryLayerTimeoutInput > 0) ? queryLayerTimeoutInput : QueryLayer.QueryTimeoutInMS;
			int maxRetries = 3;
			bool success = false;
			Stopwatch watch = null;

			QueryLayer.QueryTimeoutInMS = queryTimeout;
			while (retries < maxRetries && success == false)
			{
				try
				{
					watch = new Stopwatch();
					watch.Start();
					resp = QueryLayer.InsertDocuments(finalQuery, parameters, 8);
					if (resp == null)
					{
						GlobalInitializer.getLogger().DebugLvl(logFunction, 1, "Response is NULL from query layer for query: [{0}]", finalQuery);
					}
					else if (resp.errList != null && resp.errList.Count > 0)
					{
						GlobalInitializer.getLogger().DebugLvl(logFunction, 1, "Execution of query failed with error. Error: [{0}], Query: [{1}]", resp.errList[0].errLogMessage, finalQuery);
					}
					else
					{
						// numDocs is used only in the timing log.
						numDocs = ((resp != null && resp.searchResult != null && resp.searchResult.resultItem != null) ?
							resp.searchResult.resultItem.Count : 0);
						success = true;
					}
				}
				catch (SearchServerException exp)
				{
					GlobalInitializer.getLogger().DebugLvl(logFunction, 1, @"Error inserting doc(s): {0}", exp.ToString());
				}
				finally
				{
					// The finally block handles bookkeeping for success, a failed response and a
					// caught exception alike. retries is incremented only here, which keeps the
					// loop bounded at maxRetries.
					watch.Stop();

					if (success == false)
					{
						if (++retries < maxRetries)
						{
							// Escalates linearly. With T=300000 the second attempt gets 600000 ms
							// and the third 900000 ms.
							QueryLayer.QueryTimeoutInMS += queryTimeout;
							GlobalInitializer.getLogger().DebugLvl(logFunction, 1, "Increasing QueryLayer time to {0} milli-secs. Retry attempt # {1}", QueryLayer.QueryTimeoutInMS, retries);
						}
						else
						{
							GlobalInitializer.getLogger().DebugLvl(logFunction, 1, "Insertion of doc(s) to RSolr failed and no more retries.");
							QueryLayer.QueryTimeoutInMS = queryTimeout;
						}
					}
					else
					{
						GlobalInitializer.getLogger().DebugLvl(logFunction, 4, "Insertion of {0} doc(s) to RSolr took {1} milliseconds", numDocs, watch.ElapsedMilliseconds);
						QueryLayer.QueryTimeoutInMS = queryTimeout;
					}
				}
			}

			return resp;
		}

		/// <summary>
		/// This overloaded API is used by ContainerAdditionTargetVerificationTask 
		/// while pruning
		/// </summary>
		/// <param name="req"></param>
		/// <param name="ciServers"></param>
		/// <returns></returns>
		public CVSearchResp InsertDocs(ContainerItemOpearationReq req, IList<CIServer> ciServers, int limit, int offset, bool commit, int ciCloudId)
		{
			int containerId = req.container.containerId;

			string ciServersUrl = GetCIServersUrlPart(ciServers);

			CVSearchReq searchRequest = null;
			
			// Prepare query string
			string queryString = global::com.pelvevel.biz.common.utils.GetSearchQuery(req.searchRequest, (uint) limit, (ulong) offset, null, out searchRequest);

			// For index-server clouds the server list comes from the request that GetSearchQuery
			// produced, not from the ciServers argument.
			if (IndexServerImpl.IsIndexServer(ciCloudId))
			{
				// update brick list here, since it is based on IS roles
				ciServersUrl = GetCIServersUrlPart(searchRequest.listOfCIServer);
			}
			string[] queryComponents = queryString.Split('&');

			List<KeyValuePair<string, string>> requestParams = new List<KeyValuePair<string, string>>();
			var queryValue = new StringBuilder();
			var parms = new Dictionary<string, string>();
			foreach (var queryComponent in queryComponents)
			{
				// Every '&'-separated component must contain '='. Without it IndexOf returns -1
				// and Substring throws ArgumentOutOfRangeException.
				var index = queryComponent.IndexOf('=');
				var key = queryComponent.Substring(0, index);
				var value = queryComponent.Substring(index + 1);
				value = System.Web.HttpUtility.UrlDecode(value);
				// Repeated keys are folded into one value. For example, "fq=a&fq=b" becomes fq ->
				// "a&fq=b", which is then sent as a single parameter value.
				if (parms.ContainsKey(key))
				{
					parms[key] = string.Format(@"{0}&{1}={2}", parms[key], key, value);
				}
				else
				{
					parms.Add(key, value);
				}
			}

			foreach (var queryComponent in parms.Keys)
			{
				if (string.Compare(queryComponent, @"q", true) == 0)
				{
					//Query Term: This is where the real query logic is defined through Lucene and boolean operators. Smart Search syntax can also be used here.
					queryValue.Append(parms[queryComponent]);
				}
				else if (string.Compare(queryComponent, @"shards", true) == 0)
				{
					// Do nothing
				}
				else
				{
					requestParams.Add(new KeyValuePair<string, string>(queryComponent, parms[queryComponent]));
				}
			}

			// de-duped field
			insertDeDupParameterAsNeeded(containerId, requestParams);

			requestParams.Add(new KeyValuePair<string, string>(@"returnResult", @"true"));

			requestParams.Add(new KeyValuePair<string, string>(@"remoteSolrs", ciServersUrl));
			requestParams.Add(new KeyValuePair<string, string>(@"metadata", GetMetadata(ciCloudId, containerId)));
			requestParams.Add(new KeyValuePair<string, string>(@"commit", commit.ToString().ToLower()));
			// withcontent is "true" exactly when the container attribute equals IR_CONTENT_NO, and
			// "false" for every other attribute value.
			requestParams.Add(new KeyValuePair<string, string>(@"withcontent", (req.container.attribute == (int) IRCONTENT_MODE.IR_CONTENT_NO).ToString().ToLower()));
			requestParams.Add(AddAllFieldsParam(ciCloudId));

			UpdateParametersForIndexServer(requestParams, ciCloudId);

			CVSearchResp resp = insertWithRetries(queryValue.ToString(), requestParams);
			if (resp != null)
			{
				// Copies the query id from the generated request so the caller can relate the
				// insert to that search.
				resp.queryId = searchRequest.queryId;
			}
			return resp;
		}

		/// <summary>
		/// This API is used by legacy db index imports, plug-in extended files (msdb, journal), plug-in etc.
		/// </summary>
		/// <param name="addDocXml"></param>
		/// <param name="container"></param>
		/// <param name="commit"></param>
		/// <returns></returns>
		public CVSearchResp InsertDocs(string addDocXml, Container container, bool commit)
		{
			// Sends the caller's prepared add XML unchanged, with the commit flag passed through.
			return QueryLayer.InsertDocuments(addDocXml, commit, false, 4);
		}

		/// <summary>
		/// This API is used to commit docs to repository
		/// </summary>
		public void Commit()
		{
			QueryLayer.Commit();
		}


		/// <summary>
		/// This API is used by interactive and batch delete job to remove docs from
		/// repository
		/// </summary>
		/// <param name="containerId"></param>
		/// <param name="documentIds"></param>
		public int DeleteDocs(int containerId, IEnumerable<string> documentIds)
		{
			// Materialized once so a lazy sequence is enumerated a single time.
			List<string> documentIdsList = documentIds.ToList();
			string documentIdQuery = QueryLayer.BuildQuery(@"CONTENTID", documentIdsList, QueryOperator.QUERY_OPERATOR_OR);
			string containerIdQuery = QueryLayer.BuildQuery(@"contid", containerId.ToString(), QueryOperator.QUERY_OPERATOR_AND);
			string finalQuery = QueryLayer.BuildQuery(new List<string> {documentIdQuery, containerIdQuery}, QueryOperator.QUERY_OPERATOR_AND);

			string deleteXmlString = QueryLayer.BuildFinalDeleteQuery(new[] {finalQuery});
			QueryLayer.DeleteDocuments(deleteXmlString, 9);

			return 0;
		}

		/// <summary>
		/// Removes every document whose contid equals containerId. Returns 0 in every case.
		/// </summary>
		public int DeleteDocs(int containerId)
		{
			string containerIdQuery = QueryLayer.BuildQuery(@"contid", containerId.ToString(), QueryOperator.QUERY_OPERATOR_AND);
			string deleteXmlString = QueryLayer.BuildFinalDeleteQuery(new[] { containerIdQuery });
			QueryLayer.DeleteDocuments(deleteXmlString, 9);
			return 0;
		}

		/// <summary>
		/// This API is called when a review set is deleted or quiesced
		/// </summary>
		/// <param name="corename"></param>
		public bool DeleteContainer(string corename)
		{
			if (string.IsNullOrEmpty(corename))
			{
				GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:DeleteContainer", 1, "corename is null or empty");
				return false;
			}
			
			using (TimerLog log = new TimerLog(GlobalInitializer.getLogger(), @"SolrReviewsetSearchCriteria:DeleteContainer", 5, string.Format(@"Deleting of RSolr core [{0}]", corename), true))
			{
				return QueryLayer.DeleteCore(corename, true, true);
			}
		}

		protected override void SetAdditionalHostInfo(HostInfo info, CIServer server)
		{
			// Every host built for a CI server gets the base context "solr".
			info.BaseContext = @"solr";
		}

		protected override void BuildSearchCriteria()
		{
			/* First build the user provided key-word search criteria - its important to build the key-word criteria first, because we use 
			 * the userKeywordFound to decide if any other criteria for custom/common contain anything of value. For instance, if a custom
			 * filter is present with no value set, we flag it as filter present with no value set - in which case, we may not want to display
			 * results or execute a query */

			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building keyword criteria..");
			BuildKeywordCriteria();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building keyword criteria completed..");

			/* Now - if no keyword criteria are provided, user may have specified common criteria filters - build the common criteria filters */
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building common criteria..");
			BuildCommonCriteria();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building common criteria completed..");

			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building EmailgroupFilterCrtiteria..");
			BuildEmailGroupFilterCriteria();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building EmailgroupFilterCrtiteria completed..");

			/* Now - build the custom filters if provided */
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building custom criteria if any..");
			BuildCustomCriteria();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building custom criteria completed..");

			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building FileGroupFilterCriteria..");

			// File-group criteria are built only when the user has a domain whose service type is
			// not APPLE_MOBILE_DEVICE; a missing user or domain skips them too.
			if (searchRequest.userInformation != null && searchRequest.userInformation.domain != null
				&& searchRequest.userInformation.domain.serviceType != (int)serviceType.APPLE_MOBILE_DEVICE)
			{
				BuildFileGroupCriteria();
				GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building FileGroupFilterCriteria completed..");
			}
			
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building GraphgroupFilterCrtiteria..");
			BuildGraphGroupCriteria();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building GraphgroupFilterCrtiteria completed..");

			BuildDataCriteria();

			// If Insight query is defined
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building RawQuery..");
			BuildRawQuery();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building Raw query completed..");

			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building Facets..");
			BuildFacets();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building Facets completed..");

			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building Stats (if any)..");
			BuildStats();
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSearchCriteria", 5, "Building Stats completed..");
		}

		protected override void BuildKeywordCriteria()
		{
			base.BuildKeywordCriteria();
		
			// The short-circuit means advSearchGrp.cvSearchKeyword is dereferenced only after
			// userKeywordFound is true. The stored value is the string "False", because
			// bool.ToString is capitalized.
			if (userKeywordFound && searchRequest.advSearchGrp.cvSearchKeyword.isExactWordsOptionSelected)
			{
				QueryLayer.ExtendedSearchParameters[ExtendedParams.EP_EXACT_WORDS.ToString()] = new List<string>() { false.ToString() };
			}
		}

		/// <summary>
		/// Builds "contid:&lt;containerId&gt;,itemAddedTime:&lt;unix
		/// time&gt;[,cloudid:&lt;id&gt;]". For example, container 3032 and cloud 7 give
		/// "contid:3032,itemAddedTime:&lt;now&gt;,cloudid:7". A cloud id of zero or below leaves
		/// out the cloudid part.
		/// </summary>
		protected string GetMetadata(int ciCloudId, int containerId)
		{
			//<fld name="contid" type="int">3032</fld>
			//<fld name="itemAddedTime" type="int">1596027576</fld>
			StringBuilder metaData = new StringBuilder();
			metaData.AppendFormat(@"{0}:{1}", @"contid", containerId);
			// The time is read on each call, so every insert is stamped with the moment its
			// parameters were built.
			metaData.AppendFormat(@",{0}:{1}", @"itemAddedTime", GenericUtils.UnixTime);

			if (ciCloudId > 0)
			{
				metaData.AppendFormat(@",{0}:{1}", @"cloudid", ciCloudId);
			}
			else
			{
				GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria::GetMetadata", 2, "Not passing content-indexing cloudid as it is zero");
			}

			return metaData.ToString();
		}

		protected override void BuildSecurityCriteria()
		{
			/* Do not build security-based criteria for SOLR search - we will use post-filtering to eliminate unauthorized items */
			GlobalInitializer.getLogger().DebugLvl(@"SolrReviewsetSearchCriteria:BuildSecurityCriteria", 5, "Building security completed..");
		}

		/// <summary>
		/// Replaces the instance's searchRequest with req and rebuilds everything on the shared
		/// query layer. req.advSearchGrp must be non-null. A missing keyword object is replaced by
		/// an empty one before the criteria are built. The query runs as a grouping search with
		/// both numeric arguments 0.
		/// </summary>
		public override CVSearchResp GetStatistics(CVSearchReq req)
		{
			searchRequest = req;
			BuildSearchParameters();

			InitSearchEngine(searchRequest.listOfCIServer);

			if (searchRequest.advSearchGrp.cvSearchKeyword == null)
			{
				searchRequest.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();
			}


			BuildSearchCriteria();
			BuildSearchFilterCriteria();
			AddResultFieldNames();

			string query = BuildFinalQuery();

			return (CVSearchResp) QueryLayer.Execute(SearchType.CV_GROUPING_SEARCH_TYPE, query, 0, 0);
		}

		/// <summary>
		/// Finds the two query parameters case-insensitively, but the field parameter must then
		/// equal "RETURN_UNIQUE_RESULTS_BY_FIELD" exactly; a lowercase name is found yet adds no
		/// filter. With no mode, results collapse on the mapped field. SKIP_DUPLICATES filters
		/// IS_DUPLICATE 0, DUPLICATES_ONLY filters 1, and any other mode adds nothing.
		/// </summary>
		protected override void BuildSearchFilterCriteria()
		{
			base.BuildSearchFilterCriteria();

			if (searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null)
			{
				var uniqueResultsByField = searchRequest.searchProcessingInfo.queryParams.FirstOrDefault(p => string.Equals(@"RETURN_UNIQUE_RESULTS_BY_FIELD", p.param, StringComparison.OrdinalIgnoreCase));
				var uniqueResultsMode = searchRequest.searchProcessingInfo.queryParams.FirstOrDefault(p => string.Equals(@"UNIQUE_RESULTS_MODE", p.param, StringComparison.OrdinalIgnoreCase));

				if (uniqueResultsByField != null && uniqueResultsByField.param == @"RETURN_UNIQUE_RESULTS_BY_FIELD")
				{
					if (uniqueResultsMode == null)
					{
						//By default the collapsing on the field is done by "BY_HEAD_OF_GROUP_RETUEN_ALL_GROUPS"
						string solrFieldInputABC = QueryLayer.GetDefaultSolrFieldName(uniqueResultsByField.value);
						// Doubled braces in the format string are literal, so a mapped field "x"
						// yields "{!collapse field=x}".
						string solrCollapsingStr =  string.Format(@"{{!collapse field={0}}}",solrFieldInputABC);
						QueryLayer.BuildQueryFilter(solrCollapsingStr);
					}
					else
					{
						string isDuplicateValue = string.Empty;
						if (uniqueResultsMode.value == @"SKIP_DUPLICATES") // IS_DUPLICATE = 0
						{
							isDuplicateValue = @"0";
						}
						else if (uniqueResultsMode.value == @"DUPLICATES_ONLY") // IS_DUPLICATE = 1
						{
							isDuplicateValue = @"1";
						}

						if (!string.IsNullOrEmpty(isDuplicateValue))
						{
							string solrIsDuplicateValue = QueryLayer.BuildQuery(@"IS_DUPLICATE", isDuplicateValue);
							QueryLayer.BuildQueryFilter(solrIsDuplicateValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Joins server URLs with commas and no spaces, for example "urlA,urlB". An empty list
		/// gives "".
		/// </summary>
		protected string GetCIServersUrlPart(IList<CIServer> ciServers)
		{
			StringBuilder ciServersUrl = new StringBuilder();
			foreach (CIServer ci in ciServers)
			{
				if (ciServersUrl.Length > 0)
				{
					ciServersUrl.Append(@",");
				}
				ciServersUrl.Append(ci.cIServerURL);
			}

			return ciServersUrl.ToString();
		}

		/// <summary>
		/// Pairs AfId with AfOf. BuildAfIdAfOfQuery matches them against the AFILEID and
		/// AFILEOFFSET fields.
		/// </summary>
		public struct LegacyRestoreData
		{
			public long AfId;
			public long AfOf;

			public LegacyRestoreData(long afid, long afof)
			{
				AfId = afid;
				AfOf = afof;
			}
		}

		/// <summary>
		/// Each pair becomes (AFILEID AND AFILEOFFSET), and the pairs are ORed. For example,
		/// (10,200) and (11,0) select documents at id 10 offset 200 or id 11 offset 0. The two-item
		/// list is reused, which works because each pair's query string is built before the list is
		/// cleared.
		/// </summary>
		protected string BuildAfIdAfOfQuery(IList<LegacyRestoreData> archFileIdsAndOffsets)
		{
			var afIdAfOfQueryList = new List<string>(archFileIdsAndOffsets.Count);
			var afIdAfOfQueryComps = new List<string>(2);

			foreach (LegacyRestoreData rd in archFileIdsAndOffsets)
			{
				LegacyRestoreData afIdAfOf = (LegacyRestoreData)rd;
				string afIdQuery = QueryLayer.BuildQuery(@"AFILEID", afIdAfOf.AfId.ToString());
				string afOfQuery = QueryLayer.BuildQuery(@"AFILEOFFSET", afIdAfOf.AfOf.ToString());

				afIdAfOfQueryComps.Clear();
				afIdAfOfQueryComps.Add(afIdQuery);
				afIdAfOfQueryComps.Add(afOfQuery);

				string afIdAfOfQuery = QueryLayer.BuildQuery(afIdAfOfQueryComps, QueryOperator.QUERY_OPERATOR_AND);
				afIdAfOfQueryList.Add(afIdAfOfQuery);
			}

			return QueryLayer.BuildQuery(afIdAfOfQueryList, QueryOperator.QUERY_OPERATOR_OR);
		}

		/// <summary>
		/// Serializes the user guid, all tag guids of this call, the current UTC time and the
		/// lowercase operation type into one JSON record for TAGHISTORY.
		/// </summary>
		private string getTagHistoryDetails(string userGuid, List<string> tagGuid, Pelvevel.InfoRetrieval.OperationType opType)
		{
			string tagHistoryJson = string.Empty;
			string functionName = @"getTagHistoryDetails";

			TagUserHistory tagUserHistory = new TagUserHistory { userGuid = userGuid, tagGuid = tagGuid, timeStamp = DateTime.UtcNow, operationType = opType.ToString().ToLower() };
			tagHistoryJson = JsonConvert.SerializeObject(tagUserHistory);
			GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Tag User History - [{0}]", tagHistoryJson);
			return tagHistoryJson;
		}

		/// <summary>
		/// solr-push tag call does not understand the below facet identities 
		/// </summary>
		/// <param name="searchReq"></param>
		private CVSearchReq preProcessSearchReqforTags(DM2ContentIndexingDataContract.CVSearchReq searchReq)
		{
			CVSearchReq tagSearchReq = null;

			if (searchReq != null)
			{
				//applying copy constructor workaround
				tagSearchReq = GenericConverter.Convert(searchReq, searchReq.GetType(), typeof(CVSearchReq)) as CVSearchReq;
				if (tagSearchReq != null && tagSearchReq.facetRequests != null && tagSearchReq.facetRequests.facetRequest != null)
				{
					foreach (var eachFacetRequest in tagSearchReq.facetRequests.facetRequest)
					{
						eachFacetRequest.identity = FacetIdentity.ANY;

						if (eachFacetRequest.stringParameter != null && eachFacetRequest.stringParameter.Count > 0)
						{
							foreach (var eachStringParameter in eachFacetRequest.stringParameter)
							{
								eachStringParameter.selected = true;
							}
						}
						else if (eachFacetRequest.dateParameter != null && eachFacetRequest.dateParameter.Count > 0)
						{
							foreach (var eachDateParameter in eachFacetRequest.dateParameter)
							{
								eachDateParameter.selected = true;
							}
						}
						else if (eachFacetRequest.rangeParameter != null && eachFacetRequest.rangeParameter.Count > 0)
						{
							foreach (var eachRangeParameter in eachFacetRequest.rangeParameter)
							{
								eachRangeParameter.selected = true;
							}
						}
					}
				}
			}

			return tagSearchReq;
		}

		protected override void BuildDataTypeCriteria()
		{
			//data type criteria is not applicable here, so consciously doing nothing here to avoid unnecessary query building
			qDataTypeFilter = string.Empty;
		}

		/// <summary>
		/// Builds one atomic update that adds or removes tags on every document matching the
		/// combined criteria, then sends it with commit. With a search request, the criteria are
		/// rebuilt from it first; without one, the criteria fields are read as they are and not
		/// rebuilt here. Returns true only for a non-null response with no errors.
		/// </summary>
		public bool pushTags(List<DM2ContentIndexingDataContract.Tag> tags, List<string> turboGuidLst, List<string> docIdLst, List<string> itemHashLst, string userGuid, int containerId, Pelvevel.InfoRetrieval.OperationType opType, DM2ContentIndexingDataContract.CVSearchReq searchReq, bool isBulk)
		{
			string function = @"SolrReviewsetSearchCriteria:pushTags";

			if (searchReq != null)
			{
				searchRequest = preProcessSearchReqforTags(searchReq);
				ReviewSetSearchImpl.PreProcessSearchRequest(searchRequest);
				BuildFacets();
				BuildKeywordCriteria();
				BuildCommonCriteria();
				BuildEmailGroupFilterCriteria();
				if(searchRequest.userInformation != null && searchRequest.userInformation.domain != null 
					&& searchRequest.userInformation.domain.serviceType != (int)serviceType.APPLE_MOBILE_DEVICE)
				{
					BuildFileGroupCriteria();
				}
			}
			var paramSetList = new HashSet<string>();
			var paramList = new List<string>();
			var searchCriteriaFinalQuery = string.Empty;

			// In case of bulk operation, we do not add the following criteria since we only query using the search criteria post applying filters 
			if (!isBulk)
			{
				// Bulk calls skip item-identifying clauses and select documents only through the
				// search criteria and the container.
				if (itemHashLst != null && itemHashLst.Any())
				{
					paramList.Add(QueryLayer.BuildQuery(@"uniquehash", itemHashLst, QueryOperator.QUERY_OPERATOR_OR));
				}
				// Turbo guids take precedence; when both lists are supplied, docIdLst is ignored.
				if (turboGuidLst != null && turboGuidLst.Any())
				{
					// Querying Turbo GUIDs
					paramList.Add(QueryLayer.BuildQuery(@"cvturboguid", turboGuidLst, QueryOperator.QUERY_OPERATOR_OR));
				}
				//this is added just for one additional query for updating cvturboguid only, we are fetching the turboguid of that contentid where it is missing
				//and updating the cvturboguid
				else if (docIdLst != null && docIdLst.Any())
				{
					// Querying Doc Ids
					paramList.Add(QueryLayer.BuildQuery(@"contentid", docIdLst, QueryOperator.QUERY_OPERATOR_OR));
				}
			}
			// The container clause is always added, so updates never reach documents outside
			// containerId.
			paramList.Add(QueryLayer.BuildQuery(@"contid", containerId.ToString(), QueryOperator.QUERY_OPERATOR_AND));

			// Previous results with attributes

			if (joinQueryFilters != null && joinQueryFilters.Any())
			{
				// Join filters and uploaded guids are placed ahead of the other clauses. All of
				// them are later ANDed with the rest.
				paramList = joinQueryFilters.Concat(paramList).ToList();
			}

			var upLoadedGUIDList = QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.EP_UPLOADED_GUIDS.ToString()) ? QueryLayer.ExtendedSearchParameters[ExtendedParams.EP_UPLOADED_GUIDS.ToString()] : null;
			if (upLoadedGUIDList != null && upLoadedGUIDList.Any())
			{
				paramList = upLoadedGUIDList.Concat(paramList).ToList();
			}

			if (!string.IsNullOrWhiteSpace(qFileGroupCriteria))
			{
				paramList.Add(qFileGroupCriteria);
			}
			if (!string.IsNullOrWhiteSpace(qEmailGroupCriteria))
			{
				paramList.Add(qEmailGroupCriteria);
			}
			if (!string.IsNullOrWhiteSpace(qCommonCriteria))
			{
				paramList.Add(qCommonCriteria);
			}
			if (paramList.Count > 0)
			{
				searchCriteriaFinalQuery = QueryLayer.BuildQuery(paramList, QueryOperator.QUERY_OPERATOR_AND);
			}

			//Tags
			var updateList = new List<string>();
			var tagGuids = new List<string>();

			// Each tag contributes TAGGUID and TAGID updates, plus TAGVALUE when the setting
			// allows it. Two tags with the setting on give 6 updates, and the history entry makes
			// 7.
			foreach (var tag in tags)
			{
				tagGuids.Add(tag.id);
				
				updateList.Add(QueryLayer.BuildAtomicUpdateQuery(@"TAGGUID", tag.id, string.Empty, opType));
				updateList.Add(QueryLayer.BuildAtomicUpdateQuery(@"TAGID", tag.tagId.ToString(), string.Empty, opType));
				// The setting defaults to true when it is not configured.
				if (dmSetting.GetSettingBoolValue(EDMSetting.RepoPushTagValuesInSolr.ToString(), true))
				{
					updateList.Add(QueryLayer.BuildAtomicUpdateQuery(@"TAGVALUE", tag.name, string.Empty, opType));
				}
			}
			// One history entry per call covers all tags; it is added even when the tag list is
			// empty.
			updateList.Add(QueryLayer.BuildAtomicUpdateQuery(@"TAGHISTORY", getTagHistoryDetails(userGuid, tagGuids, opType), string.Empty , true));
			
			paramSetList.Add(QueryLayer.BuildAtomicUpdateQuery(updateList, searchCriteriaFinalQuery, false, true));
			var finalTagsQueryStr = QueryLayer.BuildFinalAtomicUpdateQuery(paramSetList.ToList());

			GlobalInitializer.getLogger().DebugLvl(function, 5, "Push Tag XML String query- [{0}]", finalTagsQueryStr);
			// The second argument is the commit flag, as in InsertDocs(string, Container, bool),
			// so tag changes are committed at once.
			var respTags = QueryLayer.InsertDocuments(finalTagsQueryStr, true, false, 5);

			return !(respTags == null || (respTags.errList != null && respTags.errList.Any()));
		}
	}
}
