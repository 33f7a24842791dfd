// Stand-in for the client of the browse web service (a separate service on the management server's machine): answers by the
// request's root element; a browse or find lists the entries of the folder srcPath (a find: mails.mailBoxPath) names on this machine, one page of them.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace com.pelvevel.biz.browse
{
    public class BrowseServiceClient
    {
        public string processXmlMessage(string request)
        {
            XElement req = XElement.Parse(request);
            switch (req.Name.LocalName)
            {
                case "SetWebServiceLogging":
                    return "<Error><errorCode>0</errorCode></Error>";
                case "WebServiceLoginReq":
                    return "<WebServiceLoginResp><status>true</status></WebServiceLoginResp>";
                case "WebServiceBrowseReq":
                case "WebServiceFindReq":
                    string path = (string)req.Descendants().FirstOrDefault(e => e.Name.LocalName == "srcPath" || e.Name.LocalName == "mailBoxPath") ?? throw new ArgumentException("The request names no folder: " + request);
                    int size = (int)req.Element("pageSize"), page = (int)req.Element("currentPage");
                    DirectoryInfo folder = new DirectoryInfo(path);
                    return new XElement(req.Name.LocalName == "WebServiceBrowseReq" ? "WebBrowseResp" : "WebFindResp", new XElement("browseItem",
                        folder.EnumerateFileSystemInfos("*", req.Name.LocalName == "WebServiceBrowseReq" ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories)
                            .OrderBy(i => i.FullName, StringComparer.Ordinal).Skip(size * page).Take(size > 0 ? size : int.MaxValue)
                            .Select(i => new XElement("BrowseItem", new XElement("name", i.Name), new XElement("fullPath", i.FullName)))),
                        new XElement("requestedSrcPath", path)).ToString(SaveOptions.DisableFormatting);
                default:
                    throw new NotSupportedException("The browse service has no request " + req.Name.LocalName);
            }
        }
    }
}
