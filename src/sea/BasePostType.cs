/*
 * Turns one post request into the parts of an HTTP post to a search index: a handler path, a query
 * string, a body and a content type. postTypeFactory picks the concrete subclass from
 * postData.postType. The constructor stores the request data and creates an empty
 * outputQueryParams for the subclass to fill. Callers run validate before the builder methods. The
 * builders share outputQueryParams, where PopulateCommonQueryComponent adds the cvliteral and
 * commit parameters taken from inputQueryParams.
 */
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Specialized;
using DM2WebLib;
using DM2WebLib.Utils;
using static com.pelvevel.biz.common.utils;

namespace com.pelvevel.biz.sea
{
    public abstract class BasePostType : global::com.pelvevel.biz.http.HttpBaseModule
    {
        protected DataSourceInfo dsInfo;
        protected SEPostData postData;
        /// <summary>
        /// Query parameters collected for the outgoing request. It starts empty for each instance
        /// and only grows, since the Populate methods and subclasses add to it.
        /// </summary>
        protected NameValueCollection outputQueryParams;
        /// <summary>
        /// Parameters from the incoming request. It may be null, in which case the Populate methods
        /// add nothing.
        /// </summary>
        protected NameValueCollection inputQueryParams;

        public BasePostType(SEPostData postData, NameValueCollection inputQueryParams, DataSourceInfo inpDsInfo)
        {
            this.postData = postData;
            this.dsInfo = inpDsInfo;
            this.inputQueryParams = inputQueryParams;
            this.outputQueryParams = new NameValueCollection();
        }

        /// <summary>
        /// Returns true when postData can be sent; on false, error holds the reason.
        /// </summary>
        public abstract bool validate(ref Error error);

        /// <summary>
        /// Both CSV post types map to CSVType. Returns null when postData is null (error 1001) or
        /// its type is not one of the handled ones, such as postTypeNone (error 10774). Callers
        /// must therefore check for null as well as for the error.
        /// </summary>
        public static BasePostType postTypeFactory(SEPostData postData, NameValueCollection inputQueryParams,
            DataSourceInfo dsInfo, ref Error error)
        {
            string location = "BasePostType:postTypeFactory";

            BasePostType instance = null;
            if (postData == null)
            {
                error = AddMsgError(1001, "Input post data object is emtpy", location);
            }
            else
            {
                if (postData.postType == SEPostType.postTypeCSVData || postData.postType == SEPostType.postTypeCSVString)
                {
                    instance = new CSVType(postData, inputQueryParams, dsInfo);
                }
                else if (postData.postType == SEPostType.postTypeJSONData)
                {
                    instance = new JSONType(postData, inputQueryParams, dsInfo);
                }
                else if (postData.postType == SEPostType.postTypeXMLData)
                {
                    instance = new XMLType(postData, inputQueryParams, dsInfo);
                }
                else
                {
                    error = AddMsgError(10774, "Invalid postType :" + postData.postType.ToString(), location);
                }
            }

            return instance;
        }

        public abstract string getHandlerName();

        public abstract string getAdditionalUrlParams();

        public abstract string getPostDataString();

        public abstract string getContentType();

        /// <summary>
        /// This method shoudl be called by all the pathways of populating the output query params
        /// </summary>
        protected void PopulateCommonQueryComponent()
        {
            // Literal parameters are added before commit parameters, which fixes their order in
            // the output collection.
            PopulateLiteralComponent();
            PopulateCommitComponent();
        }


        protected void PopulateLiteralComponent()
        {
            if (inputQueryParams != null)
            {
                // Every value of every key starting with cvliteral is copied under the same key,
                // so cvliteral.a=x&cvliteral.a=y yields both values. The prefix match is case
                // sensitive.
                foreach (var key in inputQueryParams.AllKeys)
                {
                    if (key.StartsWith("cvliteral"))
                    {
                        foreach (var val in inputQueryParams.GetValues(key))
                        {
                            outputQueryParams.Add(key, val);
                        }
                    }
                }
            }
        }

        protected void PopulateCommitComponent()
        {
            if (inputQueryParams != null)
            {
                string hardCommitDs = "enablehardcommit";
                string softCommitDs = "enablecommit";
                // Only a value equal to "true" in any letter case enables the hard commit; "1" or
                // "yes" do not. The two flags are checked independently, so both commit and
                // softCommit may be added.
                if (inputQueryParams[hardCommitDs] != null &&
                string.Equals(bool.TrueString, inputQueryParams[hardCommitDs], System.StringComparison.InvariantCultureIgnoreCase))
                {
                    outputQueryParams.Add("commit", "true");
                    LogUtil.getLogger().DebugLvl("BasePostType:PopulateCommitComponent", 3,
                        "Request received with hard commit enabled for datsourceId [{0}]", dsInfo.dataSourceId);
                }

                if (inputQueryParams[softCommitDs] != null &&
                string.Equals(bool.TrueString, inputQueryParams[softCommitDs], System.StringComparison.InvariantCultureIgnoreCase))
                {
                    outputQueryParams.Add("softCommit", "true");
                    LogUtil.getLogger().DebugLvl("BasePostType:PopulateCommitComponent", 3,
                        "Request received with soft commit enabled for datsourceId [{0}]", dsInfo.dataSourceId);
                }
            }
        }
    }
}
