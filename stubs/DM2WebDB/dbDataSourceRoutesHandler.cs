// Stand-in for the management server's data-source routes table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dbDataSourceRoutesHandler
    {
        /// <summary>Keeps the routes of the federated datasource (dataSourceRoutes rows) and marks it and its shards with its id (multinode_ds_id); answers errorCode and errorMsg (9402 when there is no such datasource).</summary>
        public DataTable CreateRoutes(DM2ContentIndexingMsg.SEDataSourceRoutesFDS routes)
        {
            DataTable t = WebDbStore.NewTable("errorCode", typeof(int), "errorMsg", typeof(string));
            if (WebDbStore.Find("datasource", "ci_id", routes.federatedDataSourceId) == null)
                t.Rows.Add(9402, "Datasource " + routes.federatedDataSourceId + " not found");
            else
            {
                WebDbStore.Upsert("dataSourceRoutes", new object[] { "federatedDataSourceId", routes.federatedDataSourceId }, "xml", WebDbStore.ToXml(routes));
                foreach (int id in (routes.entries ?? new List<DM2ContentIndexingMsg.SEDataSourceRouteEntry>()).Select(e => e.datasourceId).Append(routes.federatedDataSourceId))
                    WebDbStore.Update("datasource", new object[] { "ci_id", id }, "multinode_ds_id", routes.federatedDataSourceId);
                t.Rows.Add(0, string.Empty);
            }
            return t;
        }

        /// <summary>The stored routes of the federated datasource as one row holding the routes XML: one route set (the datasource) with its entries; an entry
        /// given by datasource only gets the datasource's core and the host and port of its client.</summary>
        public DataTable GetRoutes(DM2ContentIndexingMsg.SEGetDataSourceRoutesReq req)
        {
            DataTable t = WebDbStore.NewTable("routes", typeof(string));
            string xml = WebDbStore.Value("dataSourceRoutes", "xml", "federatedDataSourceId", req.federatedDataSourceId);
            if (xml != null)
            {
                System.Xml.Linq.XElement set = new System.Xml.Linq.XElement("SEDataSourceRouteEntry", new System.Xml.Linq.XElement("datasourceId", req.federatedDataSourceId),
                    System.Xml.Linq.XElement.Parse(xml).Element("entries"));
                foreach (System.Xml.Linq.XElement entry in set.Descendants("SEDataSourceRouteEntry").Where(e => e.Element("coreName") == null).ToList())
                {
                    Dictionary<string, string> ds = WebDbStore.Find("datasource", "ci_id", (string)entry.Element("datasourceId")), client = WebDbStore.Find("client", "id", WebDbStore.Str(ds, "ClientId"));
                    if (ds != null)
                        entry.Add(new System.Xml.Linq.XElement("coreName", WebDbStore.Str(ds, "actual_core_name")), new System.Xml.Linq.XElement("routeNode", new System.Xml.Linq.XElement("clientEntity",
                            new System.Xml.Linq.XElement("clientId", WebDbStore.Int(client, "id")), new System.Xml.Linq.XElement("hostName", WebDbStore.Str(client, "hostName"))), new System.Xml.Linq.XElement("portNumber", WebDbStore.Int(client, "port"))));
                }
                t.Rows.Add(new System.Xml.Linq.XElement("SEDataSourceRoutes", new System.Xml.Linq.XElement("routes", set)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            }
            return t;
        }
    }
}
