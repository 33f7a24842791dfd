/*
 * Provides search criteria for a compliance search over a central index. The query layer type is
 * fixed at construction, and the discovery criteria the base class builds can be read back as a
 * query string.
 */
using DM2ContentIndexingMsg;
using System.Xml.Serialization;
using Pelvevel.Utils;
using Pelvevel.InfoRetrieval;
using DM2WebService;
using DM2WebLib;
using System.Linq.Expressions;
using Microsoft.Win32;
using DM2WebDB;
using DM2WebLib.CustomGen;

namespace com.pelvevel.biz.search
{
    public class CentralIdxComplianceSearchCriteria:SolrComplianceSearchCriteria
    {
        private QueryLayerType queryLayerType;
        /// <summary>
        /// Turns off the inherited app-type subquery and Java GUI discovery criteria switches, and
        /// keeps the query layer type that GetQueryLayerType returns.
        /// </summary>
        public CentralIdxComplianceSearchCriteria(QueryLayerType qlType): base()
        {
            this.includeAppTypeSubQuery = false;
            this.buildJavaGuiDiscoveryCriteria = false;
            this.queryLayerType = qlType;
        }

        protected internal override QueryLayerType GetQueryLayerType()
        {
            return queryLayerType;
        }

        public string GetDiscoveryCriteriaQuery(string discoveryOption = null)
        {
            this.BuildDiscoveryCriteria(discoveryOption);
            return this.qDiscoveryCriteria;
        }
    }
}
