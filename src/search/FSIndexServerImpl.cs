/*
 * Builds the compliance-mode source index collection list by asking dmDataSourceCollectionInfo for
 * this cloud and role's source type, passing the Edge sub-source type in cloud mode and None
 * otherwise.
 */
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebDB;


namespace com.pelvevel.biz.search
{
    public class FSIndexServerImpl : IndexServerImpl
    {
        public FSIndexServerImpl()
            : base("FileSystem Index")
        { }

        protected override List<DataSourceCollectionInfo> GetComplianceModeSourceIndexDataSources()
        {
            CloudSubSourceType cloudBaseType = _cloudMode ? CloudSubSourceType.Edge : CloudSubSourceType.None;

            var dataSources = dmDataSourceCollectionInfo.GetDataSourcesCollectionInfo(_cloudId, RoleInfo.GetSourceType(_roleName), cloudBaseType);

            // A null lookup is returned as null, not as an empty list.
            if (dataSources == null)
            {
                return null;
            }

            return dataSources.ToList();
        }
    }
}
