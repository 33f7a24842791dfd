// Stand-in for the management server's data-source routes table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dbDataSourceRoutesHandler
    {
        /// <summary>Keeps the routes of the federated datasource (dataSourceRoutes rows); answers errorCode and errorMsg.</summary>
        public DataTable CreateRoutes(DM2ContentIndexingMsg.SEDataSourceRoutesFDS routes)
        {
            WebDbStore.Upsert("dataSourceRoutes", new object[] { "federatedDataSourceId", routes.federatedDataSourceId }, "xml", WebDbStore.ToXml(routes));
            DataTable t = WebDbStore.NewTable("errorCode", typeof(int), "errorMsg", typeof(string));
            t.Rows.Add(0, string.Empty);
            return t;
        }

        /// <summary>The stored routes of the federated datasource as one row holding the routes XML: one route set (the datasource) with its entries.</summary>
        public DataTable GetRoutes(DM2ContentIndexingMsg.SEGetDataSourceRoutesReq req)
        {
            DataTable t = WebDbStore.NewTable("routes", typeof(string));
            string xml = WebDbStore.Value("dataSourceRoutes", "xml", "federatedDataSourceId", req.federatedDataSourceId);
            if (xml != null)
            {
                System.Xml.Linq.XElement set = new System.Xml.Linq.XElement("SEDataSourceRouteEntry", new System.Xml.Linq.XElement("datasourceId", req.federatedDataSourceId),
                    System.Xml.Linq.XElement.Parse(xml).Element("entries"));
                t.Rows.Add(new System.Xml.Linq.XElement("SEDataSourceRoutes", new System.Xml.Linq.XElement("routes", set)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            }
            return t;
        }
    }
}
