/*
 * Builds the URLs that drive a search server's data-import handlers for download-center packages.
 * Each URL starts from the core URL, which is hostInfo.URL and hostInfo.Context joined by a slash.
 * A handler name and a query string are appended to it, and import commands ask for
 * synchronous=true.
 */
using Pelvevel.InfoRetrieval;
using System;
using System.Web;

namespace com.pelvevel.biz.downloadCenter
{
    public class SolrPackageImport
    {
        public static string getUrlForFullImport(ExtendedHostInfo hostInfo)
        {
            return String.Format("{0}?command=full-import&synchronous=true", getUrlForDataImport(hostInfo));
        }

        public static string getFinalUrlForDeltaImport(ExtendedHostInfo hostInfo)
        {
            var url = getUrlForDataImport(hostInfo);
            // The time zone name is URL-encoded before insertion, so spaces become plus signs and
            // cannot break the query string.
            var queryString = buildDeltaImportQueryString(HttpUtility.UrlEncode(hostInfo.hostTimeZoneName));
            return String.Format("{0}?{1}", url, queryString);
        }

        public static string getUrlForDataImport(ExtendedHostInfo hostInfo)
        {
            return String.Format("{0}/{1}", getCoreUrl(hostInfo), getDownloadCenterDataHandlerName());
        }

        public static string getUrlFormatForSpecificPackagesImport(ExtendedHostInfo hostInfo)
        {
            var url = new System.Text.StringBuilder();
            url.AppendFormat("{0}/{1}?command=delta-import&synchronous=true", getCoreUrl(hostInfo), getDCHandlerNameForSelectPackages());
            // The result is itself a format string: {0} and {1} are left for the caller to fill
            // with the package id list and the platform mapping id list.
            url.Append("&packageidlist={0}&pkgplatformmapidlist={1}"); //for off cycle sync
            return url.ToString();
        }

        public static string getUrlForSpecificPackageFullImport(ExtendedHostInfo hostInfo)
        {
            var url = new System.Text.StringBuilder();
            url.AppendFormat("{0}/{1}?command=full-import&synchronous=true", getCoreUrl(hostInfo), getDCHandlerNameForSelectPackages());            
            return url.ToString();
        }

        public static string getCoreUrl(ExtendedHostInfo hostInfo)
        {
            // With URL base and Context dc the core URL is base/dc; the other builders add
            // /select, /update or an import handler name to it.
            return String.Format("{0}/{1}", hostInfo.URL, hostInfo.Context);
        }

        public static string getUrlForSelectHandler(ExtendedHostInfo hostInfo)
        {
            return String.Format("{0}/{1}", getCoreUrl(hostInfo), "select");
        }

        public static string getUrlForUpdateHandler(ExtendedHostInfo hostInfo)
        {
            return String.Format("{0}/{1}", getCoreUrl(hostInfo), "update");
        }

        public static string getDownloadCenterDataHandlerName()
        {
            return "dataimport_1";
        }

        public static string getDCHandlerNameForSelectPackages()
        {
            return "importgivenpackages";
        }

        public static string getDeltaImportQueryStringFormat()
        {
            // {0} receives the time zone name, already URL-encoded by getFinalUrlForDeltaImport.
            return "command=delta-import&solrtimezonename={0}&synchronous=true";
        }

        public static string buildDeltaImportQueryString(string searchServerTimeZoneName)
        {
            return String.Format(getDeltaImportQueryStringFormat(), searchServerTimeZoneName);
        }
    }
}
