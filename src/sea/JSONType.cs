/*
 * Checks and describes a post whose documents arrive as one JSON string. validate stops at the
 * first failed check (null post, wrong post type, blank body), sets error through AddMsgError and
 * returns false; otherwise it returns true. It reads the expected type and the body through the
 * virtual PostType and getPostDataString, which is how XMLType reuses it unchanged.
 */
using DM2ContentIndexingMsg;
using System.Collections.Specialized;
using com.pelvevel.biz.sea.DCubeDataContract;
using static com.pelvevel.biz.common.utils;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Handles documents given as one JSON string; XMLType handles an XML string the same way.
    /// </summary>
    public class JSONType : BasePostType
    {
        public JSONType(SEPostData postData, NameValueCollection inputQueryParams, DataSourceInfo dsInfo)
            : base(postData, inputQueryParams, dsInfo)
        {
        }

        /// <summary>
        /// Protected virtual so that a subclass can change the type validate expects without
        /// rewriting validate.
        /// </summary>
        protected virtual SEPostType PostType
        {
            get { return SEPostType.postTypeJSONData; }
        }

        public override bool validate(ref Error error)
        {
            string location = GetType().Name + ":validate";
            bool retStatus = false;

            // postData is checked first because the later checks dereference it.
            if (postData == null)
            {
                error = AddMsgError(1001, "Input post data object is emtpy", location);
            }
            else if (postData.postType != PostType)
            {
                error = AddMsgError(10774, "Invalid postType :" + postData.postType.ToString(), location);
            }
            else if (string.IsNullOrWhiteSpace(getPostDataString()))
            {
                // Blank includes null, so a post whose jsonData is missing fails here with code
                // 10771.
                error = AddMsgError(10771, "No data to process for posttype : " + postData.postType.ToString(), location);
            }
            else
            {
                retStatus = true;
            }

            return retStatus;
        }

        public override string getHandlerName()
        {
            return "/" + "update";
        }

        public override string getContentType()
        {
            return "application/json";
        }

        public override string getAdditionalUrlParams()
        {
            // A source id of zero or below adds no fm.ds parameter.
            if (dsInfo.dataSourceId > 0)
            {
                outputQueryParams.Add("fm.ds", dsInfo.dataSourceId.ToString());
            }
            this.PopulateCommonQueryComponent();
            return DM2WebLib.HttpUtil.ToQueryString(outputQueryParams);
        }

        public override string getPostDataString()
        {
            return postData.jsonData?.jsonString;
        }
    }
}
