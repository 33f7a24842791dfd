/*
 * Holds a built preview URL together with the request's security filter and strict-security flag;
 * both strings start empty rather than null.
 */
using System.Web;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.legacy;
using System.Xml.XPath;
using System.Drawing.Imaging;
using DM2WebDB;

namespace com.pelvevel.biz.search
{
    public class PreviewURL
    {
        public bool securedStrictly;

        public string url = string.Empty;
        public string securityFilter = string.Empty;
    }

}
