/*
 * Picks the data source configuration for a cloud, either from a cloud id directly or by mapping
 * an index server client id to its cloud. The overloads default the client id to 0 and the V2 flag
 * to false, then require at least one positive id. Resolution refreshes analytics engine
 * information when the cloud id is not valid and the client id maps to no cloud. Cloud-mode clouds
 * get a CloudDataSourceConfiguration and standalone ones a StandAloneDataSourceV2Configuration,
 * while any other type fails with code 12722.
 */
using System;
using System.Linq;
using com.pelvevel.biz.cloud;
using com.pelvevel.biz.common;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.internaldc;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.monitor;
using com.pelvevel.biz.monitor.dataContract;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Utils;
using Newtonsoft.Json;

namespace com.pelvevel.biz.DataSource
{
    public class DataSourceConfigurationFactory
    {
        public static IDataSourceConfiguration GetInstance(int cloudId)
        {
            return GetInstance(cloudId, 0);
        }

        public static IDataSourceConfiguration GetInstance(int cloudId, int indexServerClientId)
        {
            return GetInstance(cloudId, indexServerClientId, false);
        }

        public static IDataSourceConfiguration GetInstance(int cloudId, int indexServerClientId, bool useV2ForStandAlone)
        {
            // Throws 12708 only when both ids are zero or negative; for example, cloudId 0 with
            // client id 5 passes, and the cloud is then looked up from the client id.
            if (cloudId <= 0 && indexServerClientId <= 0)
            {
                throw new CustomException(12708, String.Format("Invalid cloudid {0}", cloudId));
            }

            return GetIndexServerTypeConfiguration(cloudId, indexServerClientId, useV2ForStandAlone);
        }

        private static IDataSourceConfiguration GetIndexServerTypeConfiguration(int cloudId, int indexServerClientId, bool useV2ForStandAlone)
        {
            IDataSourceConfiguration resp = null;
            // If data source operation through index server client id
            //          1. If analytics engine is not configured and cloud id is not directly provided, we need analytics engine 
            //          configuration data to find list of cloud id
            if (!AnalyticsEngineImpl.IsValidCloud(cloudId) && (AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(indexServerClientId) == 0))
            {
                // After the refresh, the lookups below run against the updated engine information.
                AnalyticsEngineImpl.RefreshEngineInfo(AnalyticsEngineImpl.EAnalyticsRemoveCaller.DATASOURCE_OPERATION,
                    String.Format("For input cloudId [{0}]", cloudId));
            }

            // Get cloud id if the operation is triggered from index server
            if (indexServerClientId > 0)
            {
                // A positive client id overrides any cloudId passed in, and the resolved id is
                // then validated below.
                cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(indexServerClientId);
            }

            if (!AnalyticsEngineImpl.IsValidCloud(cloudId))
            {
                throw new CustomException(12708, String.Format("Invalid cloudId [{0}] provided", cloudId));
            }

            // Cloud mode is checked before standalone, so a cloud that matches both gets the
            // cloud-mode configuration.
            if (AnalyticsEngineImpl.IsCloudMode(cloudId))
            {
                resp = new CloudDataSourceConfiguration(cloudId);
            }
            else if (AnalyticsEngineImpl.IsStandaloneCloud(cloudId))
            {
                resp = new StandAloneDataSourceV2Configuration(cloudId, useV2ForStandAlone);
            }
            else
            {
                throw new CustomException(12722, String.Format("Not Implemented for server type with cloudId [{0}]", cloudId));
            }
            return resp;
        }

    }
}
