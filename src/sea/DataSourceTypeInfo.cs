/*
 * Loads data-source type definitions from the database into a cache as a map keyed by type name,
 * and answers lookups and status-flag tests from that map. getDataSourceTypesAsMap checks the
 * cache, and on a miss takes a lock, checks again, queries dbDatasourceHandler and caches the
 * result. The single-type lookups go through getDataSourceType, and each flag test checks one bit
 * of the type's status value. Unknown names give null, 0 or false, while getDataSourceTypeName
 * returns the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DM2WebDB.dmSMTPMgr;
using DM2WebLib.DM2Cache;
using DM2WebLib;
using DM2WebLib.Utils;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea.CvConstantsContract;
using DM2WebDB.sea;
namespace com.pelvevel.biz.sea
{
    public class DataSourceTypeInfo
    {
        /// <summary>
        /// Serialises cache reloads so that concurrent misses run one database query instead of
        /// several.
        /// </summary>
        static object lockobj = new object();
        /// <summary>
        /// Get the data source types and details info in the system
        /// </summary>
        /// <returns></returns>
        public static DataSourceTypes getDataSourceTypes()
        {
            DataSourceTypes typeInfo = null;

            Dictionary<string, DataSourceType> dsTypesMap = getDataSourceTypesAsMap();

            if (dsTypesMap != null)
            {
                typeInfo = new DataSourceTypes();
                // Converts the map values to a list; ordering follows the dictionary's
                // enumeration.
                typeInfo.types = dsTypesMap.Select(item => item.Value).ToList<DataSourceType>();
            }

            return typeInfo;
        }

        /// <summary>
        /// Matches the name exactly against the map keys. A null typeName makes ContainsKey throw
        /// ArgumentNullException once the map exists.
        /// </summary>
        public static DataSourceType getDataSourceType(string typeName)
        {
            DataSourceType type = null;

            Dictionary<string, DataSourceType> dsTypesMap = getDataSourceTypesAsMap();

            if (dsTypesMap != null)
            {
                if (dsTypesMap.ContainsKey(typeName))
                {
                    type = dsTypesMap[typeName];
                }
            }

            return type;
        }

        /// <summary>
        /// For example, type "A" with parentTypeName "P" and the USE_PARENT bit set gives "P".
        /// Without that bit it gives the stored typeName. An unknown name is returned as passed.
        /// </summary>
        public static string getDataSourceTypeName(string typeName)
        {
            string dsTypeName = typeName;
            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                // use the parent type if configured
                if ((!String.IsNullOrWhiteSpace(type.parentTypeName)) && (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.USE_PARENT) > 0)
                {
                    dsTypeName = type.parentTypeName;
                }
                else
                {
                    dsTypeName = type.typeName;
                }
            }

            return dsTypeName;
        }

        /// <summary>
        /// Returns 0 for an unknown name or when no types could be loaded.
        /// </summary>
        public static int GetDataSourceTypeId(string typeName)
        {
            int dataTypeId = 0;
            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                dataTypeId = type.typeId;
            }

            return dataTypeId;
        }

        /// <summary>
        /// Returns null when the cache misses and the table is empty or null. Nothing is cached in
        /// that case, so every call queries the database again until rows exist.
        /// </summary>
        public static Dictionary<string, DataSourceType> getDataSourceTypesAsMap()
        {
            Dictionary<string, DataSourceType> dsTypesMap = null;
            string cacheKey = "DCUBE_DATASOURCE_TYPE_MAP";

            object value = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.eDCubeTypeList);
            if (value != null && (value is Dictionary<string, DataSourceType>))
            {
                dsTypesMap = value as Dictionary<string, DataSourceType>;
            }
            else
            {
                lock (lockobj)
                {
                    // Re-reads the cache inside the lock, because another thread may have filled
                    // it while this one waited.
                    value = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.eDCubeTypeList);
                    if (value != null && (value is Dictionary<string, DataSourceType>))
                    {
                        dsTypesMap = value as Dictionary<string, DataSourceType>;
                        return dsTypesMap;
                    }

                    DataTable typeInfoTable = new dbDatasourceHandler().GetDataSourceTypes();

                    if (typeInfoTable != null && typeInfoTable.Rows.Count > 0)
                    {
                        // Null integer columns become 0. ToDictionary throws if two rows share a
                        // typeName or a row's typeName is null.
                        dsTypesMap = typeInfoTable.Rows.Cast<DataRow>()
                        .Select(row => new DataSourceType
                        {
                            typeId = row.Field<int?>(dbDatasourceHandler.ESEDataSourceType.DATASOURCE_TYPE_ID.ToString()).GetValueOrDefault(0),
                            typeGuid = row.Field<string>(dbDatasourceHandler.ESEDataSourceType.DATASOURCE_TYPE_GUID.ToString()),
                            attribute = row.Field<int?>(dbDatasourceHandler.ESEDataSourceType.ATTRIBUTE.ToString()).GetValueOrDefault(0),
                            status = row.Field<int?>(dbDatasourceHandler.ESEDataSourceType.STATUS.ToString()).GetValueOrDefault(0),
                            typeName = row.Field<string>(dbDatasourceHandler.ESEDataSourceType.DATASOURCE_TYPE_NAME.ToString()),
                            parentTypeGuid = row.Field<string>(dbDatasourceHandler.ESEDataSourceType.PARENT_DATASOURCE_TYPE_GUID.ToString()),
                            parentTypeName = row.Field<string>(dbDatasourceHandler.ESEDataSourceType.PARENT_DATASOURCE_TYPE_NAME.ToString())

                        }).ToDictionary(item => item.typeName, item => item);

                        // The map is stored under the same key, so later calls skip the database
                        // until this entry expires.
                        CacheImpl.AddWithExpiry(cacheKey, dsTypesMap, CacheImpl.CacheEntity.eDCubeTypeList, 300, 0);
                    }
                }
            }

            return dsTypesMap;
        }

        public static bool IsDBOnlyDataSourceType(string typeName)
        {
            bool isDBOnly = false;

            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                // This and the following flag tests each return true when the given status bit is
                // set. For example, a status value that contains the DBONLY bit gives a nonzero
                // AND, so the method returns true. Any unknown type gives false.
                isDBOnly = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.DBONLY) > 0;
            }

            return isDBOnly;
        }

        public static bool IsDummyCIInfoDataSourceType(string typeName)
        {
            bool isDummy = false;

            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                isDummy = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.DUMMY_CI) > 0;
            }

            return isDummy;
        }

        public static bool IgnoreCoreCreationDataSourceType(string typeName)
        {
            bool ignoreCoreCreation = false;

            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                ignoreCoreCreation = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.IGNORE_COREPROV) > 0;
            }

            return ignoreCoreCreation;
        }

        public static bool UseOriginalCoreNameDataSourceType(string typeName)
        {
            bool useOriginalCoreName = false;

            DataSourceType type = getDataSourceType(typeName);

            if (type != null)
            {
                useOriginalCoreName = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.USE_ORIG_CORENAME) > 0;
            }
            return useOriginalCoreName;
        }

        public static bool UseAnyValidEngine(string typeName)
        {
            bool useAnyValidEngine = false;

            DataSourceType type = getDataSourceType(typeName);
            if (type != null)
            {
                useAnyValidEngine = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.USE_ANY_VALID_ENGINE) > 0;
            }

            return useAnyValidEngine;
        }

        public static bool AnyUserPost(string typeName)
        {
            bool anyUserPost = false;

            DataSourceType type = getDataSourceType(typeName);
            if (type != null)
            {
                anyUserPost = (type.status & (int)CvConstants.DATASOURCETYPE_STATUS.ANY_USER) > 0;
            }

            return anyUserPost;
        }
    }
}
