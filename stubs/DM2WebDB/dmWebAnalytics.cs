// Stand-in for the management server's web-analytics tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmWebAnalytics
    {
        // Sites are waSite rows (SiteGUID, SiteName, CreateTime, ModifyTime, SiteData, ownerId, email, cloudId, xml); view-only users are waView rows.
        private static readonly string[] SiteColumns = { "SiteGUID", "SiteName", "CreateTime", "ModifyTime", "SiteData", "PermissionFlag", "ClientName" };

        private static DataTable Status(int errorCode, string message)
        {
            DataTable t = WebDbStore.NewTable("errorCode", typeof(int), "errorMessage", typeof(string));
            t.Rows.Add(errorCode, message);
            return t;
        }

        public DataTable addSite(int userId, string siteName, string siteGuid, string siteData, int cloudId, long creationTime, long modifiedTime, string siteDataXml, string email)
        {
            if (WebDbStore.Find("waSite", "SiteGUID", siteGuid) != null)
                return Status(12008, "Site " + siteGuid + " exists");
            WebDbStore.Insert("waSite", "SiteGUID", siteGuid, "SiteName", siteName, "SiteData", siteData, "cloudId", cloudId, "CreateTime", creationTime, "ModifyTime", modifiedTime,
                "ownerId", userId, "email", email, "xml", siteDataXml, "PermissionFlag", 1, "ClientName", WebDbStore.Value("client", "name", "id", WebDbStore.IntValue("cloud", "pseudoClientId", "cloudId", cloudId)));
            return Status(0, string.Empty);
        }

        public DataTable updateSite(int userId, string siteName, string siteGuid, string siteData, long modifiedTime, string siteDataXml)
        {
            return WebDbStore.Update("waSite", new object[] { "SiteGUID", siteGuid, "ownerId", userId }, "SiteName", siteName, "SiteData", siteData, "ModifyTime", modifiedTime, "xml", siteDataXml) > 0
                ? Status(0, string.Empty) : Status(12009, "No site " + siteGuid + " of the user");
        }

        public DataTable deleteSite(int userId, string siteGuid)
        {
            WebDbStore.Delete("waView", "siteGuid", siteGuid);
            return WebDbStore.Delete("waSite", "SiteGUID", siteGuid, "ownerId", userId) > 0 ? Status(0, string.Empty) : Status(12009, "No site " + siteGuid + " of the user");
        }

        public DataTable addViewOnlyUser(string siteGuid, string userDataXml, int userId)
        {
            System.Xml.Linq.XElement data = System.Xml.Linq.XElement.Parse(userDataXml);
            string email = (string)data.Attribute("email") ?? (string)data.Element("email");
            WebDbStore.Upsert("waView", new object[] { "siteGuid", siteGuid, "email", email }, "userId", userId, "xml", userDataXml);
            return Status(0, string.Empty);
        }

        public DataTable deleteView(string email, string siteGuid, int userId)
        {
            return WebDbStore.Delete("waView", "siteGuid", siteGuid, "email", email) > 0 ? Status(0, string.Empty) : Status(12009, "No view of " + email);
        }

        public DataTable getViewOnlyUser(string siteGuid)
        {
            DataTable t = WebDbStore.NewTable("email", typeof(string));
            foreach (Dictionary<string, string> v in WebDbStore.Select("waView", "siteGuid", siteGuid))
                t.Rows.Add(WebDbStore.Str(v, "email"));
            return t;
        }

        /// <summary>The sites the user owns or may view (by e-mail), with the permission (1 owner, 0 view only).</summary>
        public DataTable getSites(string email, int userId)
        {
            HashSet<string> viewed = new HashSet<string>(WebDbStore.Select("waView", "email", email).Select(v => WebDbStore.Str(v, "siteGuid")));
            DataTable t = WebDbStore.ToTable("waSite", WebDbStore.Select("waSite").Where(s => WebDbStore.Int(s, "ownerId") == userId || viewed.Contains(WebDbStore.Str(s, "SiteGUID"))), SiteColumns);
            foreach (DataRow r in t.Rows)
                r["PermissionFlag"] = viewed.Contains((string)r["SiteGUID"]) && WebDbStore.IntValue("waSite", "ownerId", "SiteGUID", r["SiteGUID"]) != userId ? "0" : "1";
            return t;
        }

        public DataTable getSiteTitle(string siteGuid, string email, int userId)
        {
            return WebDbStore.ToTable("waSite", WebDbStore.Select("waSite", "SiteGUID", siteGuid).Where(s => WebDbStore.Int(s, "ownerId") == userId || WebDbStore.Find("waView", "siteGuid", siteGuid, "email", email) != null), "SiteData");
        }

        public DataTable getSiteData(string siteGuid)
        {
            return WebDbStore.ToTable("waSite", WebDbStore.Select("waSite", "SiteGUID", siteGuid), "SiteData");
        }

        public DataTable getDomains(string siteGuid)
        {
            DataTable t = WebDbStore.NewTable("domain", typeof(string));
            foreach (Dictionary<string, string> d in WebDbStore.Select("waDomain", "siteGuid", siteGuid))
                t.Rows.Add(WebDbStore.Str(d, "domain"));
            return t;
        }

        /// <summary>The index servers serving web analytics the user may use: permission flag and site data (the server URL).</summary>
        public DataTable getMediaAgents(int userId)
        {
            DataTable t = WebDbStore.NewTable("PermissionFlag", typeof(int), "SiteData", typeof(string));
            foreach (Dictionary<string, string> s in WebDbStore.Select("indexServer", "role", "Web Analytics"))
                t.Rows.Add(new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, WebDbStore.Int(s, "clientId")) ? 1 : 0, WebDbStore.Str(s, "url"));
            return t;
        }

        public int GetCloudIdForSite(string siteGuid)
        {
            return WebDbStore.IntValue("waSite", "cloudId", "SiteGUID", siteGuid);
        }
    }
}
