/*
 * Manages the lifecycle of a datasource (create, update, delete) and of sharded multinode setups.
 * The steps that depend on the server live in abstract members that subclasses implement. A single
 * create runs validation, an optional skip or reuse, and the subclass pre-configuration, then
 * CreateCollectionAndDataSource, which calls PerformCollectionCreation and then
 * ValidateAndCreateDataSource. PostConfigureDatasource runs last, and the work is rolled back if a
 * later phase fails. A multinode create first builds one datasource per shard across the
 * participating clients. It then builds a federated datasource whose routinginfo property lists
 * the shard ids, writes hash-range routes to the database and pushes them to each node, deleting
 * everything on any failure. Each public entry point stores userId in a field that every helper
 * reads, and errors travel as ErrorInfo values, where an errorCode above zero means failure.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using com.pelvevel.biz.com.pelvevel.biz.indexing;
using com.pelvevel.biz.common;
using com.pelvevel.biz.http;
using com.pelvevel.biz.DataSource.util;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using NameValuePair = com.pelvevel.biz.indexing.datacontract.NameValuePair;

namespace com.pelvevel.biz.DataSource
{
    /// <summary>
    /// Provides base implementation for managing lifecycle of a datasource
    /// </summary>
    public abstract class BaseDataSourceConfiguration : HttpBaseModule, IDataSourceConfiguration
    {
        /// <summary>
        /// Cloud id fixed at construction. CreateDataSource copies it onto every incoming request,
        /// so it replaces whatever cloud id the caller supplied.
        /// </summary>
        protected int cloudId;
        /// <summary>
        /// Overwritten at the start of every public operation and read by the protected helpers for
        /// permission lookups, audits and database writes. Helpers therefore act for the user of
        /// the most recent public call, and for user 0 before any call.
        /// </summary>
        protected int userId;
        protected DataSourceRoutesHandler dsRoutesHandler;
        protected DatasourceHandler dsHandler;
        protected DataSourceConfigurationHelper dsConfigurationHelper;
        protected dbDatasourceHandler dbDsHandler;
        protected dbCollectionHandler dbCollHandler;
        protected dbDataSourceRoutesHandler dbRoutesHandler;
        /// <summary>
        /// This class reads this field but never assigns it. The shard requests in
        /// CreateMultinodeConfiguration and the post-processing in PostConfigureDatasource use
        /// whatever value it holds when they run.
        /// </summary>
        protected SEDSType datasourceType;
        /// <summary>
        /// Filled by ValidateAndCreateDataSource from RetrieveLookupSchemaAndDelete on the first
        /// request's datasource, and replaced on every later call.
        /// </summary>
        protected JObject dsCreationLookupSchemaObj;

        /// <summary>
        /// Perform any validations before the datasource creation
        /// </summary>
        /// <param name="createCollectionReq">request to create the datasource</param>
        /// <param name="err">Error information</param>
        /// <returns>true - validation succeeded, false - validation failed</returns>
        protected abstract bool DoDataSourceCreationValidation(CollectionReq createCollectionReq, ref ErrorInfo err);

        /// <summary>
        /// Design the create core requests as per internal or external solr nodes
        /// </summary>
        /// <param name="createCollectionReq">Create data source</param>
        /// <param name="datasourceReq">Create datasource model</param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo PreCreationConfiguration(CollectionReq createCollectionReq,
            ref CreateDataSourceReq datasourceReq);

        /// <summary>
        /// Create the collectionAndFetch core model as per internal or external solr nodes
        /// </summary>
        /// <param name="dsReq">datasource model</param>
        /// <returns>Core creation response</returns>
        protected abstract GetCollectionsResp CreateCollectionAndFetchCore(CreateDataSourceReq dsReq);

        /// <summary>
        /// Design the delete core requests as per internal or external solr nodes
        /// </summary>
        /// <param name="collectionInfo"></param>
        /// <param name="additionalParams"></param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo DeleteCollectionFromServer(SECollectionInfo collectionInfo, List<NameValuePair> additionalParams);

        /// <summary>
        /// Perform the create datasource operation as per internal or external solr nodes
        /// </summary>
        /// <param name="dsInfo">datasource information retrieved</param>
        /// <param name="ds">datasource model</param>
        /// <param name="isCreateMode">Flag indicating if the operation is to create or update</param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo CreateDataSourceAtServer(DataSourceInfo dsInfo, SEDataSource ds, bool isCreateMode);

        /// <summary>
        /// Delete datasource core as per internal or external solr nodes
        /// </summary>
        /// <param name="collectionInfo">collection information</param>
        /// <param name="additionalParams">Additional params if any</param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo DeleteDatasourceFromServer(SECollectionInfo collectionInfo,
            List<NameValuePair> additionalParams);

        /// <summary>
        /// Delete the datasource from internal or external solr nodes
        /// </summary>
        /// <param name="datasourceId">Data source Id</param>
        /// <param name="forceDelete">Force delete datasource even if there are any errors during the delete operation</param>
        /// <param name="property">Additional properties for the datasource if any</param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo DeleteDatasourceImpl(int datasourceId, bool forceDelete,
            List<NameValuePair> property);

        
        /// <summary>
        /// Perform any post configuration as per internal or external solr nodes
        /// </summary>
        /// <param name="datasourceId">Data source Id</param>
        /// <param name="dsCoreId">Core Id</param>
        /// <param name="isCreateMode">Flag indicating if the operation is to create or update</param>
        /// <returns>Error information</returns>
        protected abstract ErrorInfo PostConfigureSubImpl(int datasourceId, int dsCoreId, bool isCreateMode);


        /// <summary>
        /// Each configuration object gets its own handler instances. userId stays 0 until a public
        /// method sets it, so helpers called earlier run with that value.
        /// </summary>
        public BaseDataSourceConfiguration(int cloudId)
        {
            this.cloudId = cloudId;
            dsRoutesHandler = new DataSourceRoutesHandler();
            dsHandler = new DatasourceHandler();
            dsConfigurationHelper = new DataSourceConfigurationHelper();
            dbDsHandler = new dbDatasourceHandler();
            dbCollHandler = new dbCollectionHandler();
            dbRoutesHandler = new dbDataSourceRoutesHandler();
        }

        /// <summary>
        /// Create the datasource
        /// </summary>
        /// <param name="createCollectionReq">Create data source request</param>
        /// <param name="userId">User Id</param>
        /// <returns>Response</returns>
        ///
        public CollectionResp CreateDataSource(CollectionReq createCollectionReq, int userId)
        {
            CollectionResp response = new CollectionResp();
            using (new TimerLog(LogUtil.getLogger(), "BaseDatasourceConfiguration:CreateDataSource",
                Constants.minDebugLogLevelNum, "DataSource creation "))
            {
                try
                {
                    // Must be set before validation, because ReuseDataSourceIfExists and the
                    // creation helpers read the field rather than taking the id as a parameter.
                    this.userId = userId;
                    int datasourceId = 0;
                    ErrorInfo error = null;
                    // Stamps the configured cloud onto the request, so the reuse lookup and the
                    // subclass steps all use this object's cloud.
                    createCollectionReq.cloudId = cloudId;

                    // Perform any validations
                    if (!DoDataSourceCreationValidation(createCollectionReq, ref error))
                    {
                        // The subclass reports why validation failed through the ref error, and
                        // that error is returned unchanged.
                        response.error = error;
                        return response;
                    }

                    //Skip creation for specified source and sub source types
                    if (ShouldSkipCreation(createCollectionReq))
                    {
                        // A skipped create returns a response with neither error nor datasourceId
                        // set. Callers cannot tell it apart from a success except by the missing
                        // id.
                        LogUtil.getLogger().DebugLvl("BaseDatasourceConfiguration:CreateDataSource",
                            Constants.minDebugLogLevelNum, String.Format("Creation skipped for input criteria cloudid {0} collection name {1} sourceType {2} subSourceType {3}",
                            cloudId, createCollectionReq.collectionName, createCollectionReq.sourceType, createCollectionReq.subSourceType));
                        return response;
                    }

                    // Reuse data sources if exists
                    if (ReuseDataSourceIfExists(createCollectionReq, ref datasourceId))
                    {
                        // When reuse applies, the id of the existing datasource is returned and no
                        // collection, datasource or post-configuration work is done.
                        response.datasourceId = datasourceId;
                        LogUtil.getLogger().DebugLvl("BaseDatasourceConfiguration:CreateDataSource",
                            Constants.minDebugLogLevelNum, String.Format("Retrieved datasource id {0} for input criteria cloudid {1} and collection name {2}",
                            datasourceId, cloudId, createCollectionReq.collectionName));
                        return response;
                    }

                    // Logged at the medium debug level, unlike the other create messages, which
                    // use the minimum level.
                    LogUtil.getLogger().DebugLvl("BaseDatasourceConfiguration:CreateDataSource",
                        Constants.medDebugLogLevelNum,
                        String.Format(
                            "Performing pre configuration phase for the create request with cloudId {0} and collection name {1}",
                            cloudId, createCollectionReq.collectionName));
                    // Stays null until PreCreationConfiguration fills it through the ref
                    // parameter. A subclass that returns no error must populate it, because it is
                    // wrapped into the batch list below.
                    CreateDataSourceReq datasourceReq = null;

                    // Design the create datasource request 
                    error = PreCreationConfiguration(createCollectionReq, ref datasourceReq);
                    // A null error, or one with errorCode 0, counts as success here. This test is
                    // repeated after every phase in this class.
                    if (error != null && error.errorCode > 0)
                    {
                        response.error = error;
                        return response;
                    }

                    // Perform the create collection and datasource operations in the node
                    List<DataSourceInfo> datasourcesInfo = null;
                    // A single create goes through the same batch path as multinode shards. A
                    // failure inside it has already rolled back its own cores and datasources, so
                    // this method just returns the error.
                    error = CreateCollectionAndDataSource(new List<CreateDataSourceReq> { datasourceReq }, ref datasourcesInfo);
                    if (error != null && error.errorCode > 0)
                    {
                        response.error = error;
                        return response;
                    }

                    // Retrieve the datasource id from the response
                    datasourceId = datasourcesInfo.First().dataSourceId;
                    
                    // Perform any post configuration operations
                    error = PostConfigureDatasource(datasourceId, true);
                    // If post-configuration fails, the datasource just created is deleted with
                    // forceDelete. Its database rows are removed even when the server-side delete
                    // reports an error.
                    if (error != null && error.errorCode > 0)
                    {
                        List<int> deletedDataSources = null;
                        // The ids come from the batch result rather than from datasourceId, so
                        // every datasource created in this call is rolled back.
                        List<int> createDSList = datasourcesInfo.Select(dsInfo => dsInfo.dataSourceId).ToList();

                        // Rollback the datasource and collection in database and solr nodes
                        DoDatasourceRollback(createDSList, ref deletedDataSources, true);
                        response.error = error;
                        return response;
                    }

                    // Return the datasource id
                    response.datasourceId = datasourceId;
                    return response;
                }
                catch (CustomException custEx)
                {
                    // CustomException keeps its own code and message and is not logged. Any other
                    // exception is logged and mapped to InternalError below.
                    response.error = IndexingUtil.GetErrorObj(
                        "BaseDatasourceConfiguration:CreateDataSource", custEx.ErrorCode,
                        custEx.Message);
                    return response;
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("BaseDatasourceConfiguration:CreateDataSource", ex);
                    // The null-conditional guards the message; a null request throws earlier, when
                    // cloudId is assigned, and the exception lands in this block.
                    response.error = IndexingUtil.GetErrorObj(
                        "BaseDatasourceConfiguration:CreateDataSource", Error.ErrorCode.InternalError,
                        "Unknown error occured while creating data source [" +
                        createCollectionReq?.dataSourceName + "]");
                    return response;
                }
            }
        }


        /// <summary>
        /// Updates a datasource
        /// </summary>
        /// <param name="updateReq">Datasource information</param>
        /// <param name="userId">User Id</param>
        /// <returns>Response</returns>
        public CollectionResp UpdateDataSource(CreateDataSourceReq updateReq, int userId)
        {
            CollectionResp response = new CollectionResp();
            using (new TimerLog(LogUtil.getLogger(), "BaseDatasourceConfiguration:UpdateDataSource",
                Constants.minDebugLogLevelNum, "DataSource update "))
            {
                try
                {
                    // Set before anything else, for the same reason as in CreateDataSource: the
                    // helpers read the field.
                    this.userId = userId;
                    int datasourceId = 0;
                    ErrorInfo err = null;
            
                    // Do datasource update validation
                    if (!DoDataSourceUpdateValidation(updateReq, ref err))
                    {
                        response.error = err;
                        return response;
                    }

                    LogUtil.getLogger().DebugLvl("BaseDatasourceConfiguration:UpdateDataSource",
                        Constants.minDebugLogLevelNum, String.Format("Performing datasource update operation for datasource id {0}",
                        updateReq.dataSource.datasourceId));

                    // Perform the datasource update operation on the node
                    List<DataSourceInfo> datasourcesInfo = null;
                    // Update skips collection creation and calls ValidateAndCreateDataSource
                    // directly. The request's existing coreId is passed to the database update as
                    // it is, and no rollback runs if this fails.
                    err = ValidateAndCreateDataSource(new List<CreateDataSourceReq> { updateReq }, ref datasourcesInfo);
                    if (err != null && err.errorCode > 0)
                    {
                        response.error = err;
                        return response;
                    }

                    // Needs at least one entry; ValidateAndCreateDataSource adds one even when the
                    // datasource details can't be re-read.
                    datasourceId = datasourcesInfo.First().dataSourceId;
                    
                    // Peform any post configuration operations
                    response.error = PostConfigureDatasource(datasourceId, false);
                    // Any post-configuration error is returned together with the datasource id and
                    // nothing is undone, because an update leaves the datasource in place.
                    response.datasourceId = datasourceId;
                    return response;
                }
                catch (CustomException custEx)
                {
                    response.error = IndexingUtil.GetErrorObj(
                        "BaseDatasourceConfiguration:UpdateDataSource", custEx.ErrorCode,
                        custEx.Message);
                    return response;
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("BaseDatasourceConfiguration:UpdateDataSource", ex);
                    // The nested null-conditionals keep the message from throwing when the request
                    // or its dataSource is null.
                    response.error = IndexingUtil.GetErrorObj(
                        "BaseDatasourceConfiguration:UpdateDataSource", Error.ErrorCode.InternalError,
                        $"Unknown error occured updating data source [{updateReq?.dataSource?.datasourceId}]");
                    return response;
                }
            }
        }
        
        /// <summary>
        /// Creates a multinode configuration for sources which requires routing and sharding capabilities
        /// </summary>
        /// <param name="cloudId">Cloud Id</param>
        /// <param name="userId">User Id</param>
        /// <param name="collectionName">Collection name</param>
        /// <param name="datasourceName">Datasource Name</param>
        /// <param name="sourceType">Source Type</param>
        /// <param name="subSourceType">Sub source Type</param>
        /// <param name="numOfShards">Number of shards to create, optional</param>
        /// <param name="err">Error information</param>
        /// <returns>Datasource Id of the federated datasource created for multinode configuration</returns>
        public int CreateMultinodeConfiguration(int cloudId, int userId, string collectionName, string datasourceName,
            CloudSourceType sourceType, CloudSubSourceType subSourceType, int numOfShards, ref ErrorInfo err)
        {
            // Returns -1 on every handled failure path. On success it returns the id of the
            // federated multinode datasource, and the error is returned through err.
            err = new ErrorInfo();
            int multinodeDsId = -1;
            try
            {
                // The distribution entry supplies the shard count, the per-client shard limit, the
                // role name, the routing key field, the route type and the reuse flag. A null
                // entry means the source and subsource pair is not set up for sharding, and the
                // method fails with 1001.
                var type = DataSourceClientDistributionMap.GetInstance().GetClientDistributionForDatasource(sourceType, subSourceType);
                if (type == null)
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                        1001,
                        $"Source type {sourceType} and Subsource Type {subSourceType} are not configured for client distribution");
                    return multinodeDsId;
                }

                // With reuse enabled, one federated datasource per cloud, source type and
                // subsource type is shared. An existing one is returned directly. Otherwise the
                // caller's collectionName and datasourceName are replaced by a name derived from
                // those three values.
                if (type.ReuseExistingMultinodeConfiguration)
                {
                    LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                        Constants.minDebugLogLevelNum,
                        $"Flag to reuse existing multinode configuration is enabled for source {sourceType} and subsource {subSourceType}");
                    err = MultinodeFederatedDSExists(cloudId, sourceType, subSourceType, ref multinodeDsId);
                    if (err?.errorCode > 0)
                    {
                        return -1; // Return if there was an error fetching
                    }

                    // A positive id means a federated datasource already exists; zero or a
                    // negative value falls through to a fresh build.
                    if (multinodeDsId > 0)
                    {
                        LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                            Constants.minDebugLogLevelNum,
                            $"Multinode configuration already exists for sourceType {sourceType} and subsourcetype {subSourceType}. Reusing the multinode data source with id {multinodeDsId}");
                        return multinodeDsId;
                    }

                    collectionName = DataSourceConfigurationUtil.GetStandAloneDynamicCollectionName(cloudId,
                        sourceType, subSourceType);
                    datasourceName = collectionName;
                }

                var createDSReqs = new List<CreateDataSourceReq>();
                // A positive numOfShards overrides the configured ShardsCount. Zero or a negative
                // value keeps the configured count.
                if (numOfShards > 0)
                {
                    type.ShardsCount = numOfShards;
                }

                // A missing or non-positive per-client limit defaults to 8 before the
                // participating clients are chosen.
                if (type.MaxShardsPerClient <= 0)
                {
                    type.MaxShardsPerClient = 8;
                }

                // Returns a map from client id to the number of shards to place on that client,
                // and fills participatingClients through the ref parameter. That list is used
                // later to build the route-update URLs.
                List<int> participatingClients = null;
                var participatingClientInfo =
                    DataSourceConfigurationUtil.GetParticipatingClients(cloudId, type, ref participatingClients);

                LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration", Constants.minDebugLogLevelNum,
                    $"Creating {type.ShardsCount} sharded data sources of type {datasourceType}");
                
                // This one list instance is referenced by every shard request and by the multinode
                // request. The routinginfo property is added to it after the shards have been
                // created.
                var properties = new List<SEProperty>
                        {
                            new SEProperty {propertyName = "sourcetype".ToString(), propertyValue = sourceType.ToString()},
                            new SEProperty {propertyName = "subsourcetype".ToString(), propertyValue = subSourceType.ToString()},
                            new SEProperty {propertyName = "roletypename".ToString(), propertyValue = type.RoleTypeName},
                            new SEProperty {propertyName = "schemaversion", propertyValue = "2"}
                        };

                // The counter runs across all clients, so shard names are numbered 0 to N-1
                // without gaps. For example, clients {A: 2, B: 1} yield _shard_0 and _shard_1 on A
                // and _shard_2 on B.
                var shardCounter = 0;
                // The attribute is non-zero, so PerformCollectionCreation keeps it instead of
                // deriving one from the datasource type.
                var collectionAttr = GetShardsCollectionAttribute();
                foreach (var clientShard in participatingClientInfo)
                {
                    for (var shardOnClientCounter = 0; shardOnClientCounter < clientShard.Value; shardOnClientCounter++)
                    {
                        // Collection and datasource names get the same suffix, so shard i of each
                        // matches.
                        var shardName = GetMultinodeShardName(collectionName, shardCounter);
                        var datasourceShardName = GetMultinodeShardName(datasourceName, shardCounter);
                        
                        // Each shard request pins its collection to one client through
                        // ciserver.clientId and uses the type held in datasourceType. The
                        // federated datasource built below uses a different attribute value.
                        var dsReq = new CreateDataSourceReq
                        {
                            collectionReq = new CreateCollectionReq
                            {
                                collectionName = shardName,
                                sourceType = sourceType,
                                subsourceType = subSourceType,
                                ciserver = new CIServer
                                    { cloudID = cloudId, clientId = clientShard.Key },
                                attribute = collectionAttr
                            },
                            dataSource = new SEDataSource
                            {
                                datasourceType = datasourceType,
                                datasourceName = datasourceShardName,
                                properties = properties,
                                attribute = 16
                            }
                        };
                        createDSReqs.Add(dsReq);
                        shardCounter++;
                    }
                }

#region CreateMultinodeDataSource

                // Built now but created only after every shard exists. It is placed on the first
                // participating client; an empty client map throws here and the exception is
                // caught as InternalError.
                var multinodeDSReq = new CreateDataSourceReq
                {
                    collectionReq = new CreateCollectionReq
                    {
                        collectionName = collectionName + "_multinode",
                        sourceType = sourceType,
                        subsourceType = subSourceType,
                        ciserver = new CIServer
                            {cloudID = cloudId, clientId = participatingClientInfo.Keys.First()}
                    },
                    dataSource = new SEDataSource
                    {
                        datasourceType = SEDSType.DSMultiNodeFederatedDataSource,
                        datasourceName = datasourceName + "_multinode",
                        properties = properties,
                        attribute = 32
                    }
                };
#endregion
                List<DataSourceInfo> datasourcesInfo = null;
                // All shards are created in one parallel batch. Either they all exist afterwards,
                // or this call has already cleaned up what it made.
                err = CreateCollectionAndDataSource(createDSReqs, ref datasourcesInfo);
                if (err?.errorCode > 0)
                {
                    // Rollback is handled in CreateCollectionAndDataSource
                    return -1;
                }

                // The batch result comes from a ConcurrentBag, so its order is arbitrary. Sorting
                // on the number after the last underscore of actualCoreName puts shard i at
                // position i, and the route entry step relies on that position when assigning hash
                // ranges. The sort is numeric, so _shard_10 comes after _shard_2. A non-numeric
                // suffix throws and is caught as InternalError.
                datasourcesInfo = datasourcesInfo.OrderBy(dsInfo => int.Parse(dsInfo.actualCoreName.Split('_').Last()))
                    .ToList(); // Order by shard id for creating routes
                // Shard datasource ids in shard order. They are reused below for the routinginfo
                // property, the route entries and the rollback lists.
                var multinodeShardDataSourceIds = datasourcesInfo.Select(dsInfo => dsInfo.dataSourceId).ToList();
                
                // Update multinode datasource with shard datasource ids
                var nameValuePairs = new SEProperty()
                {
                    propertyName = "routinginfo",
                    propertyValue = XMLEncoder.encode(new NameValueMaps()
                    {
                        nameValues = new List<NameValueMap>
                        {
                            new NameValueMap
                            {
                                // The shardids values keep the sorted shard order.
                                // DeleteMultinodeConfiguration later parses this same entry to
                                // find the shards it must delete.
                                name = "shardids",
                                values = multinodeShardDataSourceIds.ConvertAll(id => id.ToString())
                            },
                            new NameValueMap
                                {name = "routingKeyFieldName", value = type.RoutingKeyFieldName},
                            new NameValueMap {name = "routeType", value = type.RouteType.ToString()}
                        }
                    })
                };

                // Adds routinginfo to the property list shared with the shard requests, after the
                // shards have been created.
                multinodeDSReq.dataSource.properties.Add(nameValuePairs);

                List<DataSourceInfo> dsInfo = null;
                // The federated datasource goes through the same batch path as a single-item list,
                // so its own partial work is cleaned up inside the call.
                err = CreateCollectionAndDataSource(new List<CreateDataSourceReq> { multinodeDSReq }, ref dsInfo);
                if (err?.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                        Constants.minDebugLogLevelNum,
                        $"Failed to create the multinode data source, deleting all the shards [{multinodeShardDataSourceIds}]");
                    // Clean up the shard data sources and collections in case of failure
                    List<int> successfullyDeletedDs = null;
                    // Only the shards exist at this point, so only they are force-deleted.
                    DoDatasourceRollback(multinodeShardDataSourceIds, ref successfullyDeletedDs, forceDelete: true);
                    return -1;
                }

                // The id is taken before the route steps so that it can head the rollback list if
                // they fail.
                multinodeDsId = dsInfo.First().dataSourceId;

                // Create an entry in the database for routing information
                var datasourceIdstoBeDeleted = new List<int> { multinodeDsId };
                // The federated id comes first, followed by every shard, so a later failure
                // removes the whole configuration.
                datasourceIdstoBeDeleted.AddRange(multinodeShardDataSourceIds);
                // Route entries are written to the database before the nodes are updated.
                // UpdateRoutesInParticipatingNodes reads them back from there.
                err = CreateDatasourceRoutesEntry(multinodeDsId, multinodeShardDataSourceIds, type.RouteType);
                if (err?.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                        Constants.minDebugLogLevelNum,
                        $"Error updating routing information for multinode data source [{multinodeDsId}] and shards [{multinodeShardDataSourceIds}] in DB, deleting all.");
                    // Clean up the shard data sources and collections in case of failure
                    List<int> successfullyDeletedDs = null;
                    DoDatasourceRollback(datasourceIdstoBeDeleted, ref successfullyDeletedDs, forceDelete: true);
                    return -1;
                }

                // Update routing information into the participating solr nodes
                var solrRoutesUrl = participatingClients.Select(clientId =>
                    DataSourceRoutesHandler.GetSolrRouteUpdateUrl(cloudId, clientId)).ToList();
                // Only the clients chosen to hold shards receive the routes.
                // DeleteMultinodeConfigFromNodes instead targets every client in the cloud.
                err = UpdateRoutesInParticipatingNodes(multinodeDsId, solrRoutesUrl);

                if (err?.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                        Constants.minDebugLogLevelNum,
                        $"Error updating routing information for multinode data source [{multinodeDsId}] and shards [{multinodeShardDataSourceIds}] in participating nodes, deleting all.");
                    // Clean up the shard data sources and collections in case of failure
                    List<int> successfullyDeletedDs = null;
                    DoDatasourceRollback(datasourceIdstoBeDeleted, ref successfullyDeletedDs, forceDelete: true);
                    return -1;
                }
            }
            catch (CustomException ex)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                    ex.ErrorCode,
                    ex.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:CreateMultinodeConfiguration", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateMultinodeConfiguration",
                    Error.ErrorCode.InternalError,
                    $"Unknown error occured while creating multinode data source");
            }

            // On success this is the federated id. After a caught exception it is whatever value
            // multinodeDsId held when the exception was thrown: -1 before the federated datasource
            // was created, or its id afterwards.
            return multinodeDsId;
        }

        /// <summary>
        /// Update internal datasource routes entry in database
        /// </summary>
        /// <param name="multinodeFedDSId">federated multinode datasource id</param>
        /// <param name="shardedDsIds">List of sharded datasource ids</param>
        /// <param name="routeType">Route Type</param>
        /// <returns>Error information</returns>
        public ErrorInfo CreateDatasourceRoutesEntry(int multinodeFedDSId, List<int> shardedDsIds,
            SEDataSourceRouteType routeType)
        {
            // Starts as an empty ErrorInfo, so a clean run returns an object with errorCode 0
            // rather than null.
            ErrorInfo error = new ErrorInfo();
            try
            {
                SEDataSourceRoutesFDS routes = new SEDataSourceRoutesFDS();
                List<SEDataSourceRouteEntry> routesEntries = new List<SEDataSourceRouteEntry>();
                LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:CreateDatasourceRoutesEntry",
                    Constants.minDebugLogLevelNum,
                    $"Creating data source routes entry in DB with multinode federated data source {multinodeFedDSId} and sharded data sources {String.Join(",", shardedDsIds)}");
                int shardsToBeCreated = shardedDsIds.Count;
                // Gets one hash-range string per shard, indexed by position. Entry i pairs
                // shardedDsIds[i] with range i, so the order of the incoming ids decides which
                // shard owns which range.
                List<string> shardHashRanges = DM2IndexHashRange.GetPartitions(shardsToBeCreated);
                routes.federatedDataSourceId = multinodeFedDSId;
                for (int i = 0; i < shardsToBeCreated; i++)
                {
                    routesEntries.Add(new SEDataSourceRouteEntry
                    {
                        datasourceId = shardedDsIds.ElementAt(i),
                        routeValue = shardHashRanges.ElementAt(i),
                        routeType = routeType,
                        attribute = dsRoutesHandler.GetRoutesCreationAttribute()
                    });
                }

                routes.entries = routesEntries;
                // The routes handler reports failure as an Error, which is converted to ErrorInfo
                // with its code and log message.
                Error err = dsRoutesHandler.CreateRoutes(routes);
                if (err != null && err.errorCode > 0)
                {
                    error = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateDatasourceRoutesEntry",
                        err.errorCode, err.errLogMessage);
                }
            }
            catch (CustomException ex)
            {
                error = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateDatasourceRoutesEntry",
                    ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:CreateDatasourceRoutesEntry", ex);
                error = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:CreateDatasourceRoutesEntry",
                    Error.ErrorCode.InternalError, "Unknown error occured while saving routing information in DB");
            }

            return error;
        }

        /// <summary>
        /// Update routing information in the participating solr nodes
        /// </summary>
        /// <param name="federatedDsId">federated datasource id</param>
        /// <param name="solrRoutesUrl">List of solr nodes for which routing information is to be updated</param>
        /// <returns>Error information</returns>
        public ErrorInfo UpdateRoutesInParticipatingNodes(int federatedDsId, List<string> solrRoutesUrl)
        {
            // Starts empty, so a run with no routes or no failures returns errorCode 0.
            ErrorInfo err = new ErrorInfo();
            try
            {
                SEGetDataSourceRoutesReq routesReq = new SEGetDataSourceRoutesReq
                {
                    federatedDataSourceId = federatedDsId,
                };
                // Routes are read back from the database rather than rebuilt from the arguments,
                // so the nodes receive exactly what was persisted for this federated id.
                SEGetDataSourceRoutesResp routesResp = dsRoutesHandler.GetRoutes(routesReq);
                // The error branch runs only when the response carries a positive error code. A
                // null response falls through to the next test, throws there, and is reported by
                // the catch block as InternalError.
                if (routesResp?.error?.errorCode > 0)
                {
                    err = IndexingUtil.GetErrorObj("StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                        routesResp.error.errorCode, routesResp.error.errLogMessage);
                }
                else if (routesResp.routes != null && routesResp.routes.routes.Any())
                {
                    // Encoded once and reused as the XML body for every node.
                    var routesInfo = XMLEncoder.encode(routesResp.routes);
                    // At most two nodes are updated at a time. The loop waits for all of them
                    // before the method returns.
                    var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
                    LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                        Constants.minDebugLogLevelNum,
                        $"Updating solr nodes {String.Join(",", solrRoutesUrl)} with the routes information of multinode federated id {federatedDsId}");
                    Parallel.ForEach(solrRoutesUrl, options, solrRouteUrl =>
                    {
                        // errorCode starts at 15701 and ParseRoutingResp may overwrite it. An
                        // error is recorded only when parsing reports failure with a positive
                        // code. When several nodes fail, one of their errors is the one returned,
                        // and nodes that succeeded are not reverted.
                        int errorCode = 15701;
                        string errorMsg = "";
                        if (!SEAHttpUtils.ParseRoutingResp(
                            HttpUtil.Post(solrRouteUrl, routesInfo, "application/xml", ref errorMsg, true),
                            ref errorCode, ref errorMsg))
                        {
                            if (errorCode > 0)
                                err = IndexingUtil.GetErrorObj(
                                    "StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                                    errorCode, errorMsg);
                        }
                    });
                }
                else
                {
                    // Finding no routes is not an error: the method logs it and returns the empty
                    // ErrorInfo without contacting any node.
                    LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                        Constants.minDebugLogLevelNum,
                        $"No routes retrieved for the multinode federated id {federatedDsId}");
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, at debug level, before it is mapped to
                // InternalError.
                LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                    Constants.minDebugLogLevelNum, exception.Message);
                err = IndexingUtil.GetErrorObj("StandAloneDataSourceV2Configuration:UpdateRoutesInParticipatingNodes",
                    Error.ErrorCode.InternalError,
                    $"Error updating routing information in participating nodes for federated id {federatedDsId}");
            }

            return err;
        }

        /// <summary>
        /// Check if multinode federated datasource exists
        /// </summary>
        /// <param name="cloudId">Cloud Id</param>
        /// <param name="sourceType">Source Type</param>
        /// <param name="subSourceType">Sub Source Type</param>
        /// <param name="multinodeFederatedDSId">Federated multinode datasource id</param>
        /// <returns>Error information</returns>
        public ErrorInfo MultinodeFederatedDSExists(int cloudId, CloudSourceType sourceType,
            CloudSubSourceType subSourceType, ref int multinodeFederatedDSId)
        {
            var err = 0;
            var errMessage = "";
            var errorInfo = new ErrorInfo();
            // The id is written through the ref parameter and the outcome is reported separately.
            // Callers treat an id above zero as meaning the datasource exists, and a positive err
            // as a failed lookup.
            multinodeFederatedDSId = dbDsHandler.GetMultinodeFederatedDataSourceId(cloudId,
                sourceType, subSourceType, ref err, ref errMessage);
            if (err > 0)
            {
                errorInfo = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:MultinodeFederatedDSExists", err,
                    errMessage);
            }

            return errorInfo;
        }

        /// <summary>
        /// Delete the datasource
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="datasourceId">data source Id</param>
        /// <param name="coreId">Core Id</param>
        /// <param name="forceDelete">flag to indicate forceful deletion</param>
        /// <param name="property">addition properties while deleting the datasource if any</param>
        /// <returns>Error information</returns>
        public ErrorInfo DeleteDataSource(int userId, int datasourceId, int coreId, bool forceDelete,
            List<NameValuePair> property)
        {
            // Starts empty, so a call that deletes nothing still returns errorCode 0.
            ErrorInfo err = new ErrorInfo();
            using (new TimerLog(LogUtil.getLogger(), "BaseDataSourceConfiguration:DeleteDataSource",
                Constants.minDebugLogLevelNum, "DataSource deletion "))
            {
                try
                {
                    // Stored before any lookup, because DeleteCollection and the subclass deletion
                    // read the field.
                    this.userId = userId;

                    // At least one positive id is required; with neither, the method fails with
                    // 10627.
                    if (datasourceId <= 0 && coreId <= 0)
                    {
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                            10627,
                            $"Invalid datasource id {datasourceId} and coreId {coreId} provided");
                        return err;
                    }

                    // When only a core id is given, it is resolved to its datasource. If no
                    // datasource owns the core, only the bare collection is deleted.
                    if (datasourceId <= 0 && coreId > 0)
                    {
                        datasourceId = dbCollHandler.GetDataSourceId(coreId);
                        if (datasourceId <= 0)
                        {
                            err = DeleteCollection(coreId, forceDelete, property);
                            return err;
                        }
                    }

                    // From here on the subclass handles deletion; the resolved id is used
                    // whichever input supplied it.
                    if (datasourceId > 0)
                    {
                        err = DeleteDatasourceImpl(datasourceId, forceDelete, property);
                    }
                }
                catch (Exception ex)
                {
                    // CustomException is not caught separately in this method, so it is also
                    // reported as InternalError with the generic message.
                    LogUtil.getLogger().logException("BaseDataSourceConfiguration:DeleteDataSource", ex);
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                        Error.ErrorCode.InternalError,
                        $"Unknown error occured while deleting the data soruce with coreId [{coreId}] | data source id [{datasourceId}]");
                }
            }

            return err;
        }

        /// <summary>
        /// Delete the multinode configuration
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="multinodeDsId">Multinode data source Id</param>
        /// <param name="reuseMultinode">Output variable which indicates if the multinode configuration needs to be reused</param>
        /// <returns>Error Information</returns>
        public ErrorInfo DeleteMultinodeConfiguration(int userId, int multinodeDsId, ref bool reuseMultinode)
        {
            ErrorInfo err = new ErrorInfo();
            string sourceTypeString = null;
            string subSourceTypeString = null;
            // Defaults to false, so every early return that doesn't reach the reuse check reports
            // "not reused".
            reuseMultinode = false;

            try
            {
                // All three properties are read in one call; routinginfo holds the XML written
                // when the configuration was created.
                Dictionary<string, string> datasourceProperties = dsHandler.GetDataSourceProperties(multinodeDsId,
                    new List<string>() {"sourcetype", "subsourcetype", "routinginfo"});
                sourceTypeString = DatasourceHandler.GetPropertyUtil(datasourceProperties, "sourcetype");
                // The parse ignores case. A blank or unknown value stops the delete with 1001
                // before anything is removed.
                if (string.IsNullOrWhiteSpace(sourceTypeString) || !Enum.TryParse(sourceTypeString, true, out CloudSourceType sourceType))
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteMultinodeConfiguration",
                        1001, $"Incorrect sourceType retrieved for the multinode data source with id [{multinodeDsId}]");
                    return err;
                }

                subSourceTypeString = DatasourceHandler.GetPropertyUtil(datasourceProperties, "subsourcetype");
                if (string.IsNullOrWhiteSpace(subSourceTypeString) || !Enum.TryParse(subSourceTypeString, true, out CloudSubSourceType subSourceType))
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteMultinodeConfiguration",
                        1001, $"Incorrect subSourceType retrieved for the multinode data source with id [{multinodeDsId}]");
                    return err;
                }

                // A shared multinode configuration is never torn down here. The method returns the
                // empty error with reuseMultinode set, and logs the decision at error level. A
                // source pair without a distribution entry throws, and the exception is caught as
                // InternalError.
                if (DataSourceClientDistributionMap.GetInstance().GetClientDistributionForDatasource(sourceType, subSourceType).ReuseExistingMultinodeConfiguration)
                {
                    reuseMultinode = true;
                    LogUtil.getLogger().Error("BaseDataSourceConfiguration:DeleteMultinodeConfiguration",
                        $"Flag to reuse existing multinode configuration is enabled for sourceType [{sourceType}] and subSourceType [{subSourceType}], not deleting the multinode configuration");
                    return err;
                }

                var routingInfoXml = DatasourceHandler.GetPropertyUtil(datasourceProperties, "routinginfo");
                NameValueMaps routingNameVal = new NameValueMaps();
                // Decodes the same NameValueMaps structure that CreateMultinodeConfiguration
                // encoded into routinginfo.
                XMLDecoder.ReadXml(routingInfoXml, routingNameVal);

                // Takes the first shardids entry and parses its values as integers. A missing
                // entry or a non-numeric id throws, and the exception is caught as InternalError.
                List<int> shardIds = routingNameVal.nameValues.Where(nameVal =>
                        nameVal.name.Equals("shardids", StringComparison.CurrentCultureIgnoreCase))
                    ?.First()
                    ?.values.Select(id => int.Parse(id)).ToList();

                List<int> successfullyDeletedDs = null;
                if (shardIds != null && shardIds.Any())
                {
                    // Shards are deleted without forcing, so a shard whose server delete fails
                    // keeps its database row and is reported as failed.
                    err = DoDatasourceRollback(shardIds, ref successfullyDeletedDs, false); // Delete all the shards
                }

                if (err != null && err.errorCode > 0)
                {
                    if (successfullyDeletedDs.Any())
                    {
                        // On a partial failure, routinginfo is rewritten to list only the shards
                        // still present, so a retry targets just those. For example, shardids [11,
                        // 12, 13] with [11, 13] deleted becomes [12].
                        int index = routingNameVal.nameValues.FindIndex(prop =>
                            prop.name.Equals("shardids", StringComparison.CurrentCultureIgnoreCase));
                        if (index != -1)
                        {
                            routingNameVal.nameValues.RemoveAt(index);
                            routingNameVal.nameValues.Add(new NameValueMap
                            {
                                name = "shardids",
                                values = shardIds.Except(successfullyDeletedDs).ToList()
                                    .ConvertAll(id => id.ToString())
                            });
                            dsHandler.UpdateDSExternalProperty(this.userId, multinodeDsId, "routinginfo",
                                XMLEncoder.encode(routingNameVal));
                        }
                    }

                    return err; // Return if there was an error in deleting any of the shards
                }

                // Removes the routing configuration from the nodes before the federated datasource
                // is deleted. The result of that removal is not checked, and only the forced
                // delete of the federated datasource decides the returned error.
                DeleteMultinodeConfigFromNodes(multinodeDsId);
                // Delete federated datasource
                err = DeleteDataSourceCoreImpl(multinodeDsId, true, null);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:DeleteMultinodeConfiguration", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteMultinodeConfiguration",
                    Error.ErrorCode.InternalError,
                    $"Unknown error while deleting multinode configuration for id [{multinodeDsId}]");
            }

            return err;
        }

        /// <summary>
        /// Delete multinode configuration in all solr nodes
        /// </summary>
        /// <param name="multinodeDsId">Multinode data source Id</param>
        /// <returns>Error information</returns>
        public ErrorInfo DeleteMultinodeConfigFromNodes(int multinodeDsId)
        {
            ErrorInfo err = new ErrorInfo();
            // The lookup uses the userId field, so the caller must have set it through a public
            // entry point. A missing datasource fails with 1001 before any node is contacted.
            DataSourceInfo multinodeDSInfo = dsHandler.GetDataSourceInfo(userId, multinodeDsId);
            if (multinodeDSInfo == null)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration::DeleteMultinodeConfigFromNodes",
                    1001,
                    $"Multinode data source with id [{multinodeDsId}] doesn't exist");
                return err;
            }

            // Targets every client of the datasource's cloud, not only those that held shards. The
            // HashSet drops duplicate client ids, so each node gets a single delete.
            var clientIds = SEACommonUtils.GetClientIdsForCloudId(multinodeDSInfo.cloudID);
            if (clientIds?.Count > 0)
            {
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
                // Nodes identify the configuration by the federated datasource's actual core name,
                // passed as the multinodedsname query parameter.
                var urlParam = new NameValueCollection(){{"multinodedsname", multinodeDSInfo.actualCoreName}};
                var deleteUrl = new HashSet<int>(clientIds).Select(clientId =>
                    DataSourceRoutesHandler.GetSolrRouteDeleteUrl(multinodeDSInfo.cloudID, clientId)).ToList();

                LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration::DeleteMultinodeConfigFromNodes",
                    Constants.minDebugLogLevelNum,
                    $"Deleting multinode data source information with id {multinodeDsId} on nodes {string.Join(",", clientIds)}");

                Parallel.ForEach(deleteUrl, options, clientConfigUrl =>
                {
                    // Uses the same error handling as the route update: 15701 is the starting
                    // code, and only a failed parse with a positive code is recorded, possibly
                    // replacing another node's error.
                    int errCode = 15701;
                    string errMsg = "";
                    if (!SEAHttpUtils.ParseRoutingResp(HttpUtil.Delete(HttpUtil.ConstructGetUri(clientConfigUrl, urlParam), ref errMsg), ref errCode, ref errMsg))
                    {
                        if (errCode > 0)
                            err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration::DeleteMultinodeConfigFromNodes", errCode, errMsg);
                    }
                });
            }
            return err;
        }
        #region Private Methods
        
        /// <summary>
        /// Check if the datasource can be reused
        /// </summary>
        /// <param name="createCollectionReq">Create collection model</param>
        /// <param name="datasourceId">datasource Id</param>
        /// <returns>true - datasource can be reused, false - new datasource need to created</returns>
        protected bool ReuseDataSourceIfExists(CollectionReq createCollectionReq, ref int datasourceId)
        {
            // Reuse happens only when the request sets reuseIfExists. The lookup is by user, cloud
            // and collection name, and a positive id means the datasource exists.
            bool canReuseDataSource = false;
            if (createCollectionReq.reuseIfExists)
            {
                // The assignment inside the condition writes the lookup result to datasourceId
                // even when it is zero or negative.
                if ((datasourceId = dsHandler.GetDataSourceId(userId, createCollectionReq.cloudId,
                    createCollectionReq.collectionName)) > 0)
                {
                    canReuseDataSource = true;
                }
            }

            return canReuseDataSource;
        }

        /// <summary>
        /// Checks whether creation can be skipped
        /// </summary>
        /// <param name="createCollectionReq">Create data source request</param>
        /// <returns>True if datasource creation can be skipped, false otherwise</returns>
        protected virtual bool ShouldSkipCreation(CollectionReq createCollectionReq)
        {
            // The default never skips; subclasses override this for source types that need no
            // datasource.
            return false;
        }

        /// <summary>
        /// Retrieve valid data source properties
        /// </summary>
        /// <param name="datasourceProperties">Input data source properties to be filtered</param>
        /// <param name="dsType">SE data source type</param>
        /// <returns>List of SEProperty</returns>
        protected List<SEProperty> GetValidDataSourceProperties(List<NameValuePair> datasourceProperties,
            SEDSType dsType)
        {
            // Returns null rather than an empty list when the type has no registered property
            // names or when the input is null. Otherwise it keeps only the properties whose names
            // are registered for the type.
            List<SEProperty> filteredProperties = null;
            List<dbDatasourceHandler.DSPropertyInfo> dsInfos =
                dbDsHandler.GetDataSourceTypePropertyNames(dsType.ToString());
            if (dsInfos != null && dsInfos.Count > 0 && datasourceProperties != null)
            {
                filteredProperties = new List<SEProperty>();
                HashSet<string> validPropertyNames =
                    new HashSet<string>(dsInfos.Select(i => i.PropertyName));

                foreach (NameValuePair property in datasourceProperties)
                {
                    // HashSet<string> with the default comparer matches names case-sensitively.
                    // Duplicate input names are kept if they are valid.
                    if (validPropertyNames.Contains(property.name))
                    {
                        filteredProperties.Add(new SEProperty
                            {propertyName = property.name, propertyValue = property.value});
                    }
                }
            }

            return filteredProperties;
        }

        /// <summary>
        /// Performs the collection creation operation
        /// </summary>
        /// <param name="datasourcesReq">List of datasource requests</param>
        /// <param name="coreIds">Output array of core ids created</param>
        /// <returns>Error Information</returns>
        protected ErrorInfo PerformCollectionCreation(List<CreateDataSourceReq> datasourcesReq, ref List<int> coreIds)
        {
            ErrorInfo err = new ErrorInfo();
            // Filled concurrently by the parallel loop below, hence the thread-safe bag.
            ConcurrentBag<int> coreIdsList = new ConcurrentBag<int>();
            using (new TimerLog(LogUtil.getLogger(), "BaseDataSourceConfiguration:PerformCollectionCreation",
                Constants.minDebugLogLevelNum, "Create/retrieve collection "))
            {
                // At most two collections are created at once, and the loop waits for all of them
                // before coreIds is set.
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
                Parallel.ForEach(datasourcesReq, options, datasourceReq =>
                {
                    try
                    {
                        int coreId = 0;

                        // A request that already carries a coreId uses that core as it is: nothing
                        // is created and the id is not added to the rollback list.
                        if (datasourceReq.coreId > 0)
                        {
                            coreId = datasourceReq.coreId;
                        }
                        else
                        {
                            // A blank schema type is filled in from the source and subsource types
                            // before creation.
                            if (string.IsNullOrWhiteSpace(datasourceReq.collectionReq.schemaType))
                            {
                                datasourceReq.collectionReq.schemaType = DataSourceConfigurationUtil.GetSchemaType(datasourceReq.collectionReq.sourceType, datasourceReq.collectionReq.subsourceType);
                            }

                            // Only a zero attribute gets the extra core attribute for the
                            // datasource type. Multinode shard requests arrive with a non-zero
                            // attribute and keep it.
                            if (datasourceReq.collectionReq.attribute == 0)
                            {
                                datasourceReq.collectionReq.attribute |= DataSourceConfigurationUtil.GetAdditionalCoreAttribute(datasourceReq.dataSource.datasourceType);
                            }

                            // The subclass creates the core on its servers and returns the
                            // collection list. The core id is taken from the first collection.
                            var coresResp = CreateCollectionAndFetchCore(datasourceReq);
                            // Three outcomes count as failure: no response, a response carrying an
                            // error, or no collection or a zero core id. Where the subclass sent
                            // no error of its own, 10581 is used.
                            if (coresResp == null)
                            {
                                err = IndexingUtil.GetErrorObj(
                                    "BaseDataSourceConfiguration:PerformCollectionCreation",
                                    10581,
                                    "Empty object returned, Core creation failed");
                            }
                            else if (coresResp.error != null && coresResp.error.errorCode > 0)
                            {
                                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PerformCollectionCreation",
                                    coresResp.error.errorCode, coresResp.error.errLogMessage);
                            }
                            else if (coresResp.collections == null || coresResp.collections.Count == 0 ||
                                     coresResp.collections[0].coreId == 0)
                            {
                                err = IndexingUtil.GetErrorObj(
                                    "BaseDataSourceConfiguration:PerformCollectionCreation",
                                    10581,
                                    "Core creation failed");
                            }
                            else
                            {
                                coreId = coresResp.collections[0].coreId;
                            }
                        }

                        // An id is added to the rollback list only when it differs from the
                        // request's original coreId, that is, when it was created here. For
                        // example, coreId 0 becoming 57 is added, while a request already holding
                        // 42 is not. The request is then updated, so the datasource step links to
                        // the core.
                        if (coreId > 0)
                        {
                            if (datasourceReq.coreId != coreId)
                            {
                                coreIdsList.Add(coreId);
                            }
                            datasourceReq.coreId = coreId;
                        }
                    }
                    catch (CustomException custEx)
                    {
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PerformCollectionCreation",
                            custEx.ErrorCode, custEx.Message);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.getLogger().logException("BaseDataSourceConfiguration:PerformCollectionCreation", ex);
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PerformCollectionCreation",
                            Error.ErrorCode.InternalError,
                            "Unknown error occured while creating the collection for data source [" +
                            datasourceReq?.dataSource?.datasourceName + "]");
                    }
                });
                // Only cores created here are collected, and in no particular order. On
                // a partial failure this list holds just the cores that exist, which is what the
                // rollback in CreateCollectionAndDataSource deletes.
                coreIds = coreIdsList.ToList();
            }

            return err;
        }

        /// <summary>
        /// Delete the collection in the database and server
        /// </summary>
        /// <param name="coreId">Core Id</param>
        /// <param name="forceDeleteFromDb">Flag to indicate forceful deletion</param>
        /// <param name="additionalParams">additional params if any</param>
        /// <returns>Error information</returns>
        protected ErrorInfo DeleteCollection(int coreId, bool forceDeleteFromDb, List<NameValuePair> additionalParams)
        {
            ErrorInfo err = new ErrorInfo();
            // The forceDeleteDataSourceFromDB setting can force the database delete even when the
            // caller passed false.
            forceDeleteFromDb =
                dmConf.GetGenericBoolVal("forceDeleteDataSourceFromDB", false) || forceDeleteFromDb;
            try
            {
                SECollectionInfo collectionInfo = CollectionHandler.GetCollectionInfo(coreId);
                // A null result or one for a different core is treated as not found, and the
                // method fails with 10574 without touching server or database.
                if (collectionInfo == null || collectionInfo.coreId != coreId)
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteCollection",
                        10574,
                        $"Couldn't fetch collection information for coreId {coreId}, userid {userId}");
                }
                else
                {
                    err = DeleteCollectionFromServer(collectionInfo, additionalParams);
                    // The database row is removed when the server delete succeeded or deletion is
                    // forced. Otherwise the row is kept and the server error is returned.
                    if ((err == null || err.errorCode == 0) || forceDeleteFromDb)
                    {
                        dbCollHandler.DeleteCollectionInfo(coreId);
                    }
                }
            }
            catch (CustomException custEx)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteCollection",
                    custEx.ErrorCode, custEx.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:DeleteCollection", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteCollection",
                    Error.ErrorCode.InternalError,
                    $"Unknown error occurred while deleting the collection with coreId {coreId}");
            }

            return err;
        }

        /// <summary>
        /// Perform the create/modify data source operations
        /// </summary>
        /// <param name="datasourceReqs">Datasource request</param>
        /// <param name="datasourcesInfo">List of datasources information</param>
        /// <returns>Error information</returns>
        protected ErrorInfo ValidateAndCreateDataSource(List<CreateDataSourceReq> datasourceReqs,
            ref List<DataSourceInfo> datasourcesInfo)
        {
            ErrorInfo err = new ErrorInfo();
            Error dsError = new Error();
            // Reset to an empty list at once, so callers can iterate it even when the method fails
            // early.
            datasourcesInfo = new List<DataSourceInfo>();
            try
            {
                ConcurrentBag<DataSourceInfo> dsConcurrentInfo = new ConcurrentBag<DataSourceInfo>();
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
                // Only the first request's datasource is validated and processed; its properties
                // are then copied onto every request in the loop. An empty list throws here, and
                // the exception is caught as InternalError.
                SEDataSource ds = datasourceReqs.First().dataSource;

                if (!dsConfigurationHelper.IsValidCreateRequest(ds, ref dsError))
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                        dsError.errorCode, dsError.errLogMessage);
                    return err;
                }

                // Both helpers run once on the shared datasource. The lookup schema they return is
                // kept in a field and replaced on every call.
                dsConfigurationHelper.ProcessDataBlendingTemplateReq(userId, ds);

                dsCreationLookupSchemaObj =
                    dsConfigurationHelper.RetrieveLookupSchemaAndDelete(userId, ds);

                DatasourceHandler.MassageSEProperty(ds);

                Parallel.ForEach(datasourceReqs, options, datasourceReq =>
                {
                    try
                    {
                        int dsId = 0;
                        int errCode = 0;
                        string errMessage = "";
                        // Every request receives the first request's property list. This is how
                        // multinode shards all get the same properties.
                        datasourceReq.dataSource.properties = ds.properties;

                        // The audit entry is written before the database update, for every
                        // request.
                        new DCubeAudit().UpdateDataSource(userId, datasourceReq);
                        // Writes the datasource row linked to the request's coreId and returns its
                        // id. A request whose datasourceId is 0 is treated as a create.
                        dsId = dbDsHandler.UpdateDataSource(datasourceReq.dataSource, userId, datasourceReq.coreId,
                            ref errCode, ref errMessage);
                        // A positive error code from the database is a failure, and so is a
                        // non-positive id with no error (10633).
                        if (errCode > 0)
                        {
                            err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                                errCode, errMessage);
                        }
                        else if (dsId <= 0)
                        {
                            err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                                10633, "Couldn't create/modify datasource");
                        }
                        else
                        {
                            bool createMode = false;
                            if (datasourceReq.dataSource.datasourceId == 0)
                            {
                                createMode = true;
                                // Writes the new id back to the request, so the server step and
                                // the caller's request both hold it.
                                datasourceReq.dataSource.datasourceId = dsId;
                            }

                            DataSourceInfo dsInfo = dsHandler.GetDataSourceInfo(userId, dsId, true);
                            if (dsInfo == null || dsInfo.dataSourceId != dsId)
                            {
                                // Even when the details can't be re-read, the id and core id are
                                // recorded so that rollback in CreateCollectionAndDataSource can
                                // still delete this datasource.
                                dsConcurrentInfo.Add(new DataSourceInfo
                                    { dataSourceId = dsId, coreId = datasourceReq.coreId });
                                err = IndexingUtil.GetErrorObj(
                                    "BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                                    10633, $"Couldn't fetch details for create/modify datasource {dsId}");
                                return;
                            }
                            else
                            {
                                dsConcurrentInfo.Add(dsInfo);
                            }

                            // The subclass applies the datasource to its server. Its info entry is
                            // already in the bag, so a server failure is still rolled back.
                            var madeDsChangesAtCore =
                                CreateDataSourceAtServer(dsInfo, datasourceReq.dataSource, createMode);
                            if (madeDsChangesAtCore != null && madeDsChangesAtCore.errorCode > 0)
                            {
                                err = madeDsChangesAtCore;
                                return;
                            }
                        }
                    }
                    catch (CustomException custEx)
                    {
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                            custEx.ErrorCode, custEx.Message);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.getLogger().logException("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                            ex);
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                            Error.ErrorCode.InternalError,
                            "unknown error occurred while creating data source [" +
                            datasourceReq?.dataSource?.datasourceName + "]");
                    }
                });

                // The order is not specified; callers that need shard order sort the list
                // themselves.
                datasourcesInfo = dsConcurrentInfo.ToList();
            }
            catch (CustomException custEx)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                    custEx.ErrorCode, custEx.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:ValidateAndCreateDataSource", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:ValidateAndCreateDataSource",
                    Error.ErrorCode.InternalError, "Unknown error occured creating data source");
            }

            return err;
        }

        /// <summary>
        /// delete the datasource from database and server
        /// </summary>
        /// <param name="datasourceId">Data source Id</param>
        /// <param name="forceDeleteFromDb">Flag to indicate forceful datasource deletion</param>
        /// <param name="additionalParams">Additional params if any</param>
        /// <returns>Error information</returns>
        protected ErrorInfo DeleteDataSourceCoreImpl(int datasourceId, bool forceDeleteFromDb, List<NameValuePair> additionalParams)
        {
            ErrorInfo err = new ErrorInfo();
            try
            {
                SECollectionInfo collectionInfo = null;
                // The properties are read once, before deletion, and the same dictionary is passed
                // to the post-delete hook, because the database rows are gone by then.
                Dictionary<string, string> datasourceProperties =
                    dsHandler.GetDataSourceProperties(datasourceId,
                        new List<string>() {"createclient", "pseudoclientid", "subclientid", "crawltype", "candelete", "dbinstanceid"});
                // The forceDeleteDataSourceFromDB setting can force the database delete regardless
                // of the argument.
                forceDeleteFromDb =
                    dmConf.GetGenericBoolVal("forceDeleteDataSourceFromDB", false) || forceDeleteFromDb;
                var pseudoClientId = DatasourceHandler.GetPropertyUtil(datasourceProperties, "pseudoclientid");
                var canDelete = true;
                // The candelete flag is consulted only when a pseudoclientid property exists. A
                // pseudoclientid that isn't numeric throws a FormatException, which is caught as
                // InternalError.
                if (!string.IsNullOrEmpty(pseudoClientId))
                {
                    Convert.ToInt32(pseudoClientId);
                    var canDeleteProperty = DatasourceHandler.GetPropertyUtil(datasourceProperties, "candelete");
                    // Only the string "false", compared without regard to case, blocks deletion
                    // (10650). A missing or any other value lets the delete proceed.
                    if(!string.IsNullOrWhiteSpace(canDeleteProperty) && Boolean.FalseString.Equals(canDeleteProperty, StringComparison.InvariantCultureIgnoreCase))
                    {
                        canDelete = false;
                        err = IndexingUtil.GetErrorObj(
                            "BaseDataSourceConfiguration:DeleteDataSource",
                            10650,
                            "Data source cannot be deleted");
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:DeleteDataSource", Constants.medDebugLogLevelNum,"Datasource doesnt have candelete flag disabled, so we will proceed deleting the datasource");
                    }
                }
                if (canDelete)
                {
                    // The lookup is permission-checked for the current user. When it finds a
                    // collection, an audit entry is written before anything is deleted.
                    GetCollectionsResp dsResp = dbDsHandler.GetDataSources(userId, datasourceId, 0, 0, 0, false, 0,
                        203, false, false);
                    if (dsResp != null && dsResp.collections != null && dsResp.collections.Count > 0)
                    {
                        collectionInfo = dsResp.collections[0];
                        new DCubeAudit().DeleteDataSource(userId, collectionInfo);
                    }
                    else if (datasourceId > 0)
                    {
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                            10628,
                            $"Logged in user {userId} doesn't have permission on datasourceId {datasourceId}");
                    }
                    else
                    {
                        err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                            10627,
                            $"Couldn't fetch collection information for datasourceid {datasourceId} and userid {userId}");
                    }
                }
                // Deletion proceeds only when the collection was found. A blocked or failed lookup
                // returns the error set above.
                if (collectionInfo != null)
                {
                    err = DeleteDatasourceFromServer(collectionInfo, additionalParams);
                    // The database delete runs when the server delete succeeded or deletion is
                    // forced. When forced, a successful database delete replaces the earlier
                    // server error.
                    if ((err == null || err.errorCode == 0) || forceDeleteFromDb)
                    {
                        int errCode = 0;
                        string errMessage = "";
                        dbDsHandler.DeleteDataSource(userId, datasourceId, 0, true, ref errCode,
                            ref errMessage);
                        if (errCode > 0)
                        {
                            err = IndexingUtil.GetErrorObj(
                                "BaseDataSourceConfiguration:DeleteDataSource", errCode,
                                errMessage);
                        }
                        else
                        {
                            // The post-delete hook runs only after the database delete reported no
                            // error, and receives the properties read before deletion.
                            var postDeleteError = dsConfigurationHelper.PostDeleteOperationForDS(userId, datasourceId, datasourceProperties, collectionInfo);

                            if (postDeleteError != null && postDeleteError.errorCode > 0)
                            {
                                err = IndexingUtil.GetErrorObj(
                                    "BaseDataSourceConfiguration:DeleteDataSource", postDeleteError.errorCode,
                                    postDeleteError.errLogMessage);
                            }
                        }
                    }
                }
            }
            catch (CustomException custEx)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                    custEx.ErrorCode, custEx.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:DeleteDataSource", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DeleteDataSource",
                    Error.ErrorCode.InternalError,
                    $"Unknown error occured while deletin data source with id [{datasourceId}]");
            }

            return err;
        }

        /// <summary>
        /// Perform the post datasource create configuration
        /// </summary>
        /// <param name="datasourceId">data source Id</param>
        /// <param name="isCreateMode">Flag to indicate if the datasource create/update operation</param>
        /// <returns>Error Information</returns>
        protected ErrorInfo PostConfigureDatasource(int datasourceId, bool isCreateMode)
        {
            ErrorInfo err = new ErrorInfo();
            try
            {
                // Reads the datasource with its collections. The first collection's coreId is
                // passed to the subclass, and an empty collection list throws, which is caught as
                // InternalError.
                GetCollectionsResp collsResp =
                    dsHandler.GetDataSources(userId, datasourceId, 0, 0, 0, false, false, true);
                err = PostConfigureSubImpl(datasourceId, collsResp.collections.First().coreId, isCreateMode);
                if (err != null && err.errorCode > 0)
                {
                    return err;
                }

                // Post-processing reports failure through collsResp.error by ref rather than
                // through a return value, so that field is checked next.
                dsConfigurationHelper.PostProcessDatasource(userId, datasourceId, datasourceType, isCreateMode,
                    ref collsResp);
                if (collsResp.error != null && collsResp.error.errorCode > 0)
                {
                    err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PostCreationConfiguration",
                        collsResp.error.errorCode, collsResp.error.errLogMessage);
                }
            }
            catch (CustomException custEx)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PostCreationConfiguration",
                    custEx.ErrorCode, custEx.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("BaseDataSourceConfiguration:PostCreationConfiguration", ex);
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:PostCreationConfiguration",
                    Error.ErrorCode.InternalError,
                    $"Unknown error occured perform post configuration for data source [{datasourceId}]");
            }

            return err;
        }

        /// <summary>
        /// Rollback the created collection operations
        /// </summary>
        /// <param name="coreIds">List of core ids for which the rollback operation has too happen</param>
        /// <returns>Error Information</returns>
        protected ErrorInfo DoCollectionRollback(List<int> coreIds)
        {
            // Starts empty; an empty coreIds list returns it as errorCode 0.
            ErrorInfo err = new ErrorInfo();
            var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
            LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:DoCollectionRollback",
                Constants.minDebugLogLevelNum,
                "Performing rollback operation for created collections with coreIds " + String.Join(",", coreIds));

            // Every core is deleted with forced database removal, two at a time. A failure does
            // not stop the others, and one of the failures is returned.
            Parallel.ForEach(coreIds, options, (coreId) =>
            {
                ErrorInfo deleteError = DeleteCollection(coreId, forceDeleteFromDb: true, additionalParams: null);
                if (deleteError != null && deleteError.errorCode > 0)
                {
                    err = deleteError;
                }
            });

            return err;
        }

        /// <summary>
        /// Rollback the created datasource operations
        /// </summary>
        /// <param name="dsIds">List of datasource Ids</param>
        /// <param name="successfullyDeleteDs">Output array of successfully deleted datasource ids</param>
        /// <param name="forceDelete">Flag to indicate forceful deletion</param>
        /// <returns>Error information</returns>
        protected ErrorInfo DoDatasourceRollback(List<int> dsIds, ref List<int> successfullyDeleteDs,
            bool forceDelete)
        {
            // Starts empty, so rolling back an empty list reports success.
            ErrorInfo err = new ErrorInfo();
            ConcurrentBag<int> deletedDS = new ConcurrentBag<int>();
            successfullyDeleteDs = new List<int>();
            var options = new ParallelOptions() { MaxDegreeOfParallelism = 2 };
            LogUtil.getLogger().DebugLvl("BaseDataSourceConfiguration:DoDatasourceRollback",
                Constants.minDebugLogLevelNum,
                "Performing rollback operation for created datasources with datasourceIds " + String.Join(",", dsIds));

            // Datasources are deleted two at a time. A failed one is left out of the success list,
            // and one failure's error is returned. DeleteMultinodeConfiguration uses the success
            // list to work out which shards remain.
            Parallel.ForEach(dsIds, options, (dsId) =>
            {
                ErrorInfo deleteError = DeleteDataSourceCoreImpl(dsId, forceDelete, null);
                if (deleteError != null && deleteError.errorCode > 0)
                {
                    err = deleteError;
                    return;
                }

                deletedDS.Add(dsId);
            });
            successfullyDeleteDs = deletedDS.ToList();
            return err;
        }

        /// <summary>
        /// Create the collection and datasource
        /// </summary>
        /// <param name="createDSReqs">Create data source request</param>
        /// <param name="datasourcesInfo">List of datasource information</param>
        /// <returns>Error information</returns>
        protected ErrorInfo CreateCollectionAndDataSource(List<CreateDataSourceReq> createDSReqs,
            ref List<DataSourceInfo> datasourcesInfo)
        {
            ErrorInfo err = new ErrorInfo();
            List<int> coreIds = null;
            // Create the collection in solr nodes
            err = PerformCollectionCreation(createDSReqs, ref coreIds);
            if (err != null && err.errorCode > 0)
            {
                // Rollback the created collections in solr nodes
                DoCollectionRollback(coreIds);
                return err;
            }

            // perform datasource operation
            err = ValidateAndCreateDataSource(createDSReqs, ref datasourcesInfo);
            if (err != null && err.errorCode > 0)
            {
                List<int> successfullyDeletedDs = null;
                List<int> datasourceIds = new List<int>();
                List<int> createdCoreIds = new List<int>();
                // The datasource ids to roll back, and the cores deleted along with them, are
                // collected together.
                foreach (var dsInfo in datasourcesInfo)
                {
                    datasourceIds.Add(dsInfo.dataSourceId);
                    createdCoreIds.Add(dsInfo.coreId);
                }
                // Rollback the created datasources in solr nodes and DB
                DoDatasourceRollback(datasourceIds, ref successfullyDeletedDs, forceDelete: true);
                // Only rollback the collections which were created while creating datasource
                var collectionIdsToBeDeleted = coreIds.Except(createdCoreIds).ToList();
                // Cores that belong to a rolled-back datasource are excluded, so only cores
                // without a datasource are deleted here. For example, coreIds [5, 6, 7] with
                // datasources on cores [5, 6] leaves [7].
                DoCollectionRollback(collectionIdsToBeDeleted);
                return err;
            }

            return err;
        }

        /// <summary>
        /// Perform the datasource update validation
        /// </summary>
        /// <param name="updateReq">Update request model</param>
        /// <param name="err">Error information</param>
        /// <returns>true - validation succeeded, false - validation failed</returns>
        protected bool DoDataSourceUpdateValidation(CreateDataSourceReq updateReq, ref ErrorInfo err)
        {
            err = new ErrorInfo();
            bool validationPassed = true;
            // The id must be non-zero, because a zero datasourceId would make
            // ValidateAndCreateDataSource create a new datasource instead of updating one.
            if (updateReq == null || updateReq.dataSource == null || updateReq.dataSource.datasourceId == 0)
            {
                err = IndexingUtil.GetErrorObj("BaseDataSourceConfiguration:DoDataSourceUpdateValidation",
                    1001, "Input doesn't have valid data");
                validationPassed = false;
            }

            return validationPassed;
        }

        /// <summary>
        /// For example, ("orders", 3) gives "orders_shard_3". The number after the last underscore
        /// is what the shard ordering in CreateMultinodeConfiguration parses back from
        /// actualCoreName.
        /// </summary>
        private string GetMultinodeShardName(string collectionName, int shardId)
        {
            return new System.Text.StringBuilder(collectionName).Append("_shard_").Append(shardId)
                .ToString();
        }

        /// <summary>
        /// The result is non-zero, so PerformCollectionCreation keeps it for shard collections
        /// instead of deriving an attribute from the datasource type.
        /// </summary>
        private int GetShardsCollectionAttribute()
        {
            return 8 | 2;
        }
        #endregion 
    }
}
