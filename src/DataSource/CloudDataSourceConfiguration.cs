/*
 * Sets up data sources and collections for clouds running in cloud mode by overriding base-class
 * hooks. PreCreationConfiguration turns the incoming request into the internal request kept in
 * internalColReq, fills the inherited datasourceType and builds the create request.
 * CreateCollectionAndFetchCore and CreateDataSourceAtServer later read internalColReq, so the
 * pre-creation step must run first on the same instance. Deletion of a data source or a collection
 * goes through one path that pings the cloud, sends a delete call and turns the HTTP status into
 * an error object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using com.pelvevel.biz.cloud;
using com.pelvevel.biz.common;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Utils;
using NameValuePair = com.pelvevel.biz.indexing.datacontract.NameValuePair;





namespace com.pelvevel.biz.DataSource
{
    public class CloudDataSourceConfiguration : BaseDataSourceConfiguration
    {

        /// <summary>
        /// Set in PreCreationConfiguration and read by the collection and schema steps, so one
        /// instance holds the state of one creation request.
        /// </summary>
        protected indexing.internaldc.CollectionInternalReq internalColReq;

        public CloudDataSourceConfiguration(int cloudId) : base(cloudId)
        {

        }

        protected override GetCollectionsResp CreateCollectionAndFetchCore(CreateDataSourceReq dsReq)
        {
            // If PreCreationConfiguration has not filled the internal request, this fails with
            // code 10581 instead of passing null on to the collection handler.
            if (internalColReq == null)
            {
                throw new CustomException(10581, "Internal collection request is empty");
            }
            // datasourceType is the inherited value resolved through ref in
            // PreCreationConfiguration.
            return new sea.CollectionHandler().CreateCloudCollection(dsReq.collectionReq, internalColReq, userId, datasourceType);
        }

        protected override indexing.datacontract.ErrorInfo CreateDataSourceAtServer(sea.DCubeDataContract.DataSourceInfo dsInfo, SEDataSource ds, bool isCreateMode)
        {
            indexing.datacontract.ErrorInfo err = new indexing.datacontract.ErrorInfo();
            // The schema is created or updated only in create mode; otherwise the fresh empty
            // ErrorInfo is returned unchanged.
            if (isCreateMode)
            {
                // Needs internalColReq to be set, because its source and sub-source types pick the
                // schema.
                err = new CloudSchemaManager().CreateUpdateSchema(userId, dsInfo, internalColReq.sourceType, internalColReq.subSourceType);
            }
            return err;
        }

        protected override indexing.datacontract.ErrorInfo DeleteCollectionFromServer(SECollectionInfo collectionInfo, List<NameValuePair> additionalParams)
        {
            indexing.datacontract.ErrorInfo err = new indexing.datacontract.ErrorInfo();
            // An unreachable cloud gives error 10571, and no delete request is sent.
            if (!CloudAPI.PingCheck(collectionInfo.cloudId))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:DeleteCollectionFromServer", 10571, "Cloud " + AnalyticsEngineImpl.GetCloudNameByCloudId(collectionInfo.cloudId) + " is not reachable");
            }
            else
            {
                string collectionName = sea.CollectionHandler.GetCollectionName(collectionInfo);
                int cloudId = collectionInfo.cloudId;
                HttpResp resp = CloudAPI.DeleteCollection(cloudId, collectionName, additionalParams);
                // A 404 is only logged and err stays empty, so deleting a collection that is
                // already gone counts as success.
                if (resp.statusCode == HttpStatusCode.NotFound)
                {
                    LogUtil.getLogger().Error("CloudDataSourceConfiguration:DeleteCollectionFromServer", String.Format("Collection {0} doesn't exists for cloudId {1}", collectionName, cloudId));
                }
                else if (resp.statusCode == HttpStatusCode.OK)
                {
                    LogUtil.getLogger().DebugLvl("CloudDataSourceConfiguration:DeleteCollectionFromServer", 2, "Collection " + collectionName + " deleted successfully");
                }
                else
                {
                    // Any status other than 404 or 200 becomes error 12607; the message uses the
                    // transport exception's text when there is one and the response body
                    // otherwise.
                    string errMsg = (resp.exception != null) ? resp.exception.Message : resp.responseString;
                    err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:DeleteCollectionFromServer", 12607, String.Format("Delete collection returned error with StatusCode [{0}, and message [{1}]", resp.statusCode, errMsg));
                }
            }

            return err;
        }

        protected override indexing.datacontract.ErrorInfo DeleteDatasourceFromServer(SECollectionInfo collectionInfo, List<NameValuePair> additionalParams)
        {
            // Here, deleting the data source on the server means deleting its collection.
            return DeleteCollectionFromServer(collectionInfo, additionalParams);
        }

        protected override indexing.datacontract.ErrorInfo DeleteDatasourceImpl(int datasourceId, bool forceDelete, List<NameValuePair> property)
        {
            return DeleteDataSourceCoreImpl(datasourceId, forceDelete, property);
        }

        /// <summary>
        /// Checks run in order (basic input, cloud permission, then the source and sub-source type
        /// pair); the first failure sets err and returns false.
        /// </summary>
        protected override bool DoDataSourceCreationValidation(CollectionReq createCollectionReq, ref indexing.datacontract.ErrorInfo err)
        {
            err = new indexing.datacontract.ErrorInfo();
            // A null request, an empty collection name or an undefined source type gives code
            // 1001, and the serialized request goes into the message.
            if (createCollectionReq == null || String.IsNullOrEmpty(createCollectionReq.collectionName) || !IndexingUtil.IsSourceTypeDefined(createCollectionReq.sourceType))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:DoDataSourceCreationValidation", 1001, "Input doesn't have valid data. Request : [" + SEACommonUtils.SerializeJson(createCollectionReq) + "]");
                return false;
            }

            // Permission is checked with the instance's cloudId and userId together with the
            // request's index server client id.
            if (!CloudUtils.DoCheckCloudPermission(cloudId, userId, createCollectionReq.indexServerClientId, CommonMsg.OperationType.ALLOW))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:DoDataSourceCreationValidation", 12729, String.Format("Permission denied on {0} for user {1}", cloudId, userId));
                return false;
            }

            if (!IndexingUtil.IsValidSourceTypeInfo(createCollectionReq.sourceType, createCollectionReq.subSourceType))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:DoDataSourceCreationValidation", 10629, String.Format("Invalid source type {0}, sub source type {1} supplied", createCollectionReq.sourceType, createCollectionReq.subSourceType));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cloud mode needs no post-configuration step, so this returns an empty ErrorInfo.
        /// </summary>
        protected override indexing.datacontract.ErrorInfo PostConfigureSubImpl(int datasourceId, int dsCoreId, bool isCreateMode)
        {
            return new indexing.datacontract.ErrorInfo();
        }

        /// <summary>
        /// On success the caller's createDataSourceReq is replaced by a newly built request; on
        /// either validation failure it is left as it was and error 10629 is returned.
        /// </summary>
        protected override indexing.datacontract.ErrorInfo PreCreationConfiguration(CollectionReq createCollectionReq, ref CreateDataSourceReq createDataSourceReq)
        {
            indexing.datacontract.ErrorInfo err = new indexing.datacontract.ErrorInfo();
            // The field is assigned before validation, so it stays set even when this method
            // returns an error.
            internalColReq = IndexingUtil.GetCollectionRequest(createCollectionReq, null, null);
            if (!IndexingUtil.IsValidSourceTypeInfo(internalColReq.sourceType, internalColReq.subSourceType))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:PreCreationConfiguration", 10629, String.Format("Invalid source type {0}, sub source type {1} supplied", internalColReq.sourceType, internalColReq.subSourceType));
            }
            else if (!IndexingUtil.GetDSTypeForSourceType(internalColReq.sourceType, internalColReq.subSourceType, ref datasourceType))
            {
                err = IndexingUtil.GetErrorObj("CloudDataSourceConfiguration:PreCreationConfiguration", 10629, String.Format("Couldn't convert to datasource type for source type {0}, sub source type {1}", internalColReq.sourceType, internalColReq.subSourceType));
            }
            else
            {
                // May be null; the role type name property is added only when a role definition is
                // found.
                RoleCreationMap.RoleCollection roleDefinition = RoleCreationMap.GetInstance().GetRoleCollection(internalColReq.sourceType, internalColReq.subSourceType);

                // Any non-empty datasourceProperty collection is kept as one JSON-serialized
                // additionalinfo property; when it is null or empty, properties starts as null and
                // is created just below.
                createDataSourceReq = new CreateDataSourceReq()
                {
                    collectionReq = new CreateCollectionReq()
                    {
                        collectionName = internalColReq.collectionName,
                        sourceType = internalColReq.sourceType,
                        subsourceType = internalColReq.subSourceType,
                        ciserver = new CIServer()
                        {
                            cloudID = internalColReq.cloudId
                        }
                    },
                    dataSource = new SEDataSource()
                    {
                        datasourceType = datasourceType,
                        datasourceName = internalColReq.dataSourceName,
                        properties = ((internalColReq.datasourceProperty == null || !internalColReq.datasourceProperty.Any()) ? null :
                                            (new List<SEProperty>() { new SEProperty() { propertyName = "additionalinfo", propertyValue = SEACommonUtils.SerializeJson(internalColReq.datasourceProperty) } })),
                        attribute = 128
                    }
                };

                if (createDataSourceReq.dataSource.properties == null)
                {
                    createDataSourceReq.dataSource.properties = new List<SEProperty>();
                }

                // Source and sub-source types are always appended as strings, so on success the
                // list holds at least these two entries.
                createDataSourceReq.dataSource.properties.Add(new SEProperty { propertyName = "sourcetype", propertyValue = internalColReq.sourceType.ToString() });
                createDataSourceReq.dataSource.properties.Add(new SEProperty { propertyName = "subsourcetype", propertyValue = internalColReq.subSourceType.ToString() });
                if (roleDefinition != null)
                {
                    createDataSourceReq.dataSource.properties.Add(new SEProperty { propertyName = "roletypename", propertyValue = RoleCreationMap.GetInstance().GetRoleTypeName(roleDefinition.RoleId) });
                }

                // Properties returned for this datasource type are appended after the fixed
                // entries, besides the additionalinfo copy; a null result adds nothing.
                var dsProperty = GetValidDataSourceProperties(internalColReq.datasourceProperty, datasourceType);
                if (dsProperty != null)
                {
                    createDataSourceReq.dataSource.properties.AddRange(dsProperty);
                }
            }
            return err;
        }

    }
}
