/*
 * Browse service for cloud storage instances that runs a machine browse through an event instead
 * of a backup set content browse. BrowseLocalDetail resolves the instance id and reads the
 * instance's general and proxy-server properties through an XML request. It then aims a
 * MachineBrowseReq at the first proxy server and raises BrowseCloudStorageClient; the handler
 * leaves its result on the event args. That result and the instance id are kept in fields that
 * BrowseLocal and VerifyLocalBrowseResp copy into the eDiscovery response, and only
 * BrowseLocalDetail sets them. Requests for the content-browse pieces or UNC browsing throw
 * NotSupportedException.
 */
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using databrowseDataContract;
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace com.pelvevel.biz.Ediscovery
{
    internal class EdiscoveryCloudStorageBrowseService : EDiscoveryCAppsBrowseService
    {
        /// <summary>
        /// Raised synchronously from BrowseLocalDetail; the manager forwards it to its
        /// BrowseCloudStorage. Without a subscriber, nothing performs the browse.
        /// </summary>
        public event MachineBrowseEventHandler BrowseCloudStorageClient;
        /// <summary>
        /// Result of the last BrowseLocalDetail call, read back by BrowseLocal and
        /// VerifyLocalBrowseResp; _instanceId is the instance that call resolved.
        /// </summary>
        private AppMsg.MachineBrowseResp _browseResp;
        private int _instanceId;

        #region CONSTRUCTOR/DESTRUCTOR
        /// <summary>
        /// Both fields are inherited; the type list holds only the cloud apps application type.
        /// </summary>
        public EdiscoveryCloudStorageBrowseService(UserEntity currentLoggedInUser, int localeId) : base(currentLoggedInUser, localeId)
        {
            applicationId = DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
            applicationTypeIds = new List<int>() { applicationId };
        }
        #endregion

        #region BrowseSubClient
        protected override void BrowseLocalDetail()
        {
            // The client id must be positive, and apps must be present with a positive instanceId
            // or a positive instanceType. For example, instanceId 0 with instanceType 3 passes,
            // while both 0 fails with 1001.
            if (browseReq.browseItem.clientID <= 0 ||
                (browseReq.browseItem.apps == null || (browseReq.browseItem.apps.instanceId <= 0 && browseReq.browseItem.apps.instanceType <= 0)))
            {
                throw new EDiscoveryCreationException(1001, $"Invalid clientId received: [{browseReq.browseItem.clientID}], " +
                    $"instanceType: [{browseReq.browseItem.apps?.instanceType ?? 0}]");
            }

            // A positive instanceId from the request is used directly, and the lookup below is
            // skipped.
            int instanceId = browseReq.browseItem.apps.instanceId;
            // Get the instance id from browse request item without instanceId but have cloud storage type
            if (instanceId <= 0)
            {
                // Get the cloud storage instance from client and type
                List<int> insIds = new DM2WebDB.sea.dbEdiscovery().GetCloudStorageInstance(browseReq.browseItem.clientID, browseReq.browseItem.apps.instanceType);
                if (!(insIds?.Count > 0))
                {
                    throw new EDiscoveryCreationException(1001, $"Found no cloud storage instance for client: [{browseReq.browseItem.clientID}], " +
                        $"instanceType: [{browseReq.browseItem.apps.instanceType}]");
                }

                // When the client has several instances of this storage type, the first returned
                // is used.
                instanceId = insIds[0];
            }

            logger.DebugLvl("EdiscoveryCloudStorageBrowseService::BrowseLocal", 4, $"Browse cloud storage for " +
                $"this instance: [{instanceId}, client: [{browseReq.browseItem.clientID}]");

            // The two property levels are OR-ed as flags so one call returns both the general and
            // the proxy-server properties.
            AppMsg.GetInstancePropertiesResponse getInstPropResp = GetInstanceProp(instanceId, AppMsg.ListPropertyLevels.LIST_GENERAL |
                AppMsg.ListPropertyLevels.LIST_PROXY_SERVERS);
            // At least one instance property entry with at least one proxy server is needed,
            // because the browse request below targets proxyServers[0].
            if (!(getInstPropResp.instanceProperties?.Count > 0) || 
                !(getInstPropResp.instanceProperties[0].cloudAppsInstance?.generalCloudProperties?.proxyServers?.Count > 0))
            {
                throw new EDiscoveryCreationException(1001, $"No valid properties for instanceId: [{instanceId}]");
            }

            // An empty path defaults to the root "/". The browse targets the first proxy server's
            // client, and only the instance type and its Azure, S3 and Google Cloud sections are
            // copied.
            MachineBrowseEventArgs arg = new MachineBrowseEventArgs(new AppMsg.MachineBrowseReq()
            {
                path = string.IsNullOrEmpty(browseReq.browseItem.path) ? "/" : browseReq.browseItem.path,
                clientEntity = new ClientEntity()
                {
                    clientId = getInstPropResp.instanceProperties[0].cloudAppsInstance.generalCloudProperties.proxyServers[0].clientId
                },
                cloudAppsProperties = new AppMsg.CloudAppsBrowseProperties()
                {
                    instance = new InstanceEntity()
                    {
                        instanceId = instanceId,
                    },
                    cloudAppInstanceProps = new AppMsg.CloudAppsInstance()
                    {
                        instanceType = getInstPropResp.instanceProperties[0].cloudAppsInstance.instanceType,
                        azureInstance = getInstPropResp.instanceProperties[0].cloudAppsInstance.azureInstance,
                        s3Instance = getInstPropResp.instanceProperties[0].cloudAppsInstance.s3Instance,
                        googleCloudInstance = getInstPropResp.instanceProperties[0].cloudAppsInstance.googleCloudInstance
                    }
                }
            });

            // Read after Invoke returns, so the handler must set BrowseResponse before returning.
            BrowseCloudStorageClient?.Invoke(this, arg);
            _browseResp = arg.BrowseResponse;
            _instanceId = instanceId;
        }

        /// <summary>
        /// Fetches instance properties at the given level through the CommServ XML handler with
        /// EV_SERVICE_GET_INSTANCE_PROPERTIES, throwing EDiscoveryCreationException on a nonzero
        /// return code.
        /// </summary>
        internal AppMsg.GetInstancePropertiesResponse GetInstanceProp(int instanceId, AppMsg.ListPropertyLevels level)
        {
            AppMsg.GetInstancePropertiesRequest getPlanReq = new AppMsg.GetInstancePropertiesRequest()
            {
                association = new AppMsg.Associations()
                {
                    entity = new List<GenericEntity>() { new GenericEntity() { instanceId = instanceId } }
                },
                filterOptions = new AppMsg.ListOptions()
                {
                    propertyLevel = level
                }
            };

            string getPlanReqStr = DM2WebLib.XMLHelper.encode(getPlanReq);
            string resp = string.Empty;

            logger.DebugLvl("EdiscoveryCloudStorageBrowseService::GetInstanceProp", 4, $"Browse cloud storage for this instance: [{instanceId}, browse request: [{getPlanReqStr}]");
            int rc = DM2WebDB.CommServ.XMLHandler.HandleXMLReq((uint)CurrentLoggedInUser.userId, (uint)LocaleId,
                (uint)CVAPIDefinitions.EV_SERVICE_GET_INSTANCE_PROPERTIES, ref getPlanReqStr, ref resp);
            logger.DebugLvl("EdiscoveryCloudStorageBrowseService::GetInstanceProp", 4, $"Browse errorcode: [{rc}], [{resp}]");
            if (rc != 0)
            {
                AppMsg.GenericResponse err = new AppMsg.GenericResponse();
                // Parses getPlanReqStr, which HandleXMLReq received by ref, as a GenericResponse.
                // If it holds an error entry, that entry's code and text replace rc and resp;
                // otherwise rc stays the handler's return code and a generic message is used.
                DM2WebLib.XMLHelper.ReadXml(getPlanReqStr, err);

                if (err.response != null && err.response.Count > 0)
                {
                    resp = err.response[0].errorString;
                    rc = (int)err.response[0].errorCode;
                }
                else
                {
                    resp = $"Failed to get details of instance properties, instanceId: [{instanceId}]";
                }

                throw new EDiscoveryCreationException(rc, resp);
            }

            AppMsg.GetInstancePropertiesResponse getInstancepropResp = new AppMsg.GetInstancePropertiesResponse();
            // On success the raw reply is parsed without further checks; callers such as
            // BrowseLocalDetail validate the fields they need.
            DM2WebLib.XMLHelper.ReadXml(resp, getInstancepropResp);

            return getInstancepropResp;
        }

        /// <summary>
        /// Runs the browse and wraps the result in a response with a single backup set that carries
        /// only the instance id. No error object is set here.
        /// </summary>
        protected override EDiscoveryBrowseResp BrowseLocal()
        {
            BrowseLocalDetail();

            return new EDiscoveryBrowseResp()
            {
                itemDetail = new EDiscoveryBrowseDetaiInfo
                {
                    fsLocal = _browseResp,
                    appsSet = new EDiscoveryBrowseFSClientDetail()
                    {
                        backupSets = new List<EDiscoveryBrowseBackupSetDetail>()
                        {
                            new EDiscoveryBrowseBackupSetDetail()
                            {
                                instanceId = _instanceId
                            },
                        }
                    }
                }
            };
        }

        // The browse runs through BrowseCloudStorageClient, never through a backup set content browse.
        protected override bool IsSubContentBrowse()
        {
            throw new System.NotSupportedException("Backup set content browse is not supported for cloud storage");
        }

        protected override BrowseRequest BuildBrowseRequest(bool isSubContentBrowse)
        {
            throw new System.NotSupportedException("Backup set content browse is not supported for cloud storage");
        }

        protected override bool CheckValidResponse(BrowseResponseList responseList)
        {
            throw new System.NotSupportedException("Backup set content browse is not supported for cloud storage");
        }

        protected override void BuildBrowseResp(BrowseResponseList responseList)
        {
            throw new System.NotSupportedException("Backup set content browse is not supported for cloud storage");
        }

        /// <summary>
        /// Fails with 1013 when no browse result was stored. Otherwise it overwrites fsLocal and
        /// appsSet on the given response, whose itemDetail must already exist.
        /// </summary>
        protected override void VerifyLocalBrowseResp(EDiscoveryBrowseResp resp)
        {
            if (_browseResp == null)
            {
                throw new EDiscoveryCreationException(1013, $"Unable to browse cloud storage content");
            }

            resp.itemDetail.fsLocal = _browseResp;
            resp.itemDetail.appsSet = new EDiscoveryBrowseFSClientDetail()
            {
                backupSets = new List<EDiscoveryBrowseBackupSetDetail>()
                {
                    new EDiscoveryBrowseBackupSetDetail()
                    {
                        instanceId = _instanceId
                    },
                }
            };
        }
        #endregion

        protected override EDiscoveryBrowseResp BrowseUNC() => throw new System.NotSupportedException("UNC browse is not supported for cloud storage");
    }
}
