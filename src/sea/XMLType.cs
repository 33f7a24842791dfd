/*
 * Reuses JSONType's validation, handler path and query parameters for an XML body: overriding
 * PostType makes validate demand the XML post type, and the body and content type come from the
 * XML fields.
 */
using DM2ContentIndexingMsg;
using System.Collections.Specialized;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.sea
{
    public class XMLType : JSONType
    {
        public XMLType(SEPostData postData, NameValueCollection inputQueryParams, DataSourceInfo dsInfo)
            : base(postData, inputQueryParams, dsInfo)
        {
        }

        protected override SEPostType PostType
        {
            get { return SEPostType.postTypeXMLData; }
        }

        public override string getContentType()
        {
            return "application/xml";
        }

        public override string getPostDataString()
        {
            return postData.xmlData?.xmlString;
        }
    }
}
