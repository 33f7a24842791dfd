/*
 * Exposes HTTP entry points that post CSV, JSON or XML data into a datasource's search index. The
 * public methods wrap their input in an SEPostData of the matching type and delegate to
 * PostDataInternal. PostDataInternal checks the id and payload, loads the datasource for the user
 * and checks post permission. It then lets a BasePostType subclass validate and build the URL and
 * body before posting to the datasource's solrUrl. Each outcome is reported both as the module
 * status through SetStatus and in the returned PostDataResp; PostCSVData and PostData return only
 * the error part.
 */
using System;
using System.Text;
using DM2ContentIndexingMsg;
using System.Collections.Specialized;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebLib.Utils;
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;

namespace com.pelvevel.biz.sea
{
    public class PostDataHandler : global::com.pelvevel.biz.http.HttpBaseModule
    {
        /// <summary>
        /// [POST] CSV data post to Datasource
        /// </summary>
        /// <param name="datasourceId">Datasource Identifier</param>
        /// <param name="csvData">CSVdata to be posted</param>
        public DM2ContentIndexingMsg.Error PostCSVData(int userId, int datasourceId,
            string csvData, NameValueCollection inputQueryParams)
        {
            // Raw CSV text goes in as postTypeCSVString, so it is sent unchanged and needs no
            // header; validation rejects only a null or whitespace-only string.
            SEPostData postData = new SEPostData();
            postData.csvData = new SECSVData()
            {
                csvString = csvData
            };
            postData.postType = SEPostType.postTypeCSVString;
            return PostData(userId, datasourceId, postData, inputQueryParams);  
        }

        // The posts with no query parameters.
        public PostDataResp PostJSONData(int userId, int datasourceId, string jsonData) => PostJSONData(userId, datasourceId, jsonData, null);

        /// <summary>
        /// With no query parameters, no cvliteral or commit parameters reach the index request.
        /// </summary>
        public PostDataResp PostXMLData(int userId, int datasourceId, string xmlData) => PostXMLData(userId, datasourceId, xmlData, null);

        /// <summary>
        /// [POST] JSON data post to the datasource
        /// </summary>
        public PostDataResp PostJSONData(int userId, int datasourceId, string jsonData,
            NameValueCollection inputQueryParams)
        {
            SEPostData postData = new SEPostData();
            postData.postType = SEPostType.postTypeJSONData;
            postData.jsonData = new SEJSONData() { jsonString = jsonData };

            // JSON and XML posts return the full PostDataResp, including the index response text,
            // unlike PostData.
            return PostDataInternal(userId, datasourceId, postData, inputQueryParams);
        }

        /// <summary>
        /// [POST] XML data post to the datasource
        /// </summary>
        public PostDataResp PostXMLData(int userId, int datasourceId, string xmlData,
            NameValueCollection inputQueryParams)
        {
            SEPostData postData = new SEPostData();
            postData.postType = SEPostType.postTypeXMLData;
            postData.xmlData = new SEXMLData() { xmlString = xmlData };

            return PostDataInternal(userId, datasourceId, postData, inputQueryParams);
        }

        /// <summary>
        /// [POST] Generic data post to the datasource
        /// </summary>
        public DM2ContentIndexingMsg.Error PostData(int userId, int datasourceId, 
            SEPostData postData, NameValueCollection inputQueryParams)
        {
            // The status is applied again from respObj. Callers of this overload lose
            // responseString and get only the error.
            PostDataResp respObj  = PostDataInternal(userId, datasourceId, postData, inputQueryParams);
            SetStatus((System.Net.HttpStatusCode)respObj.httpStatus);
            return respObj.error;
        }

        /// <summary>
        /// Base PostData function
        /// Pushes the data to datasource after authenticating the user
        /// </summary>
        /// <param name="userId"> user Identifier</param>
        /// <param name="datasourceId">Datasource Identifier</param>
        /// <param name="postData">Data to be posted</param>
        private PostDataResp PostDataInternal(int userId, int datasourceId,
            SEPostData postData, NameValueCollection inputQueryParams)
        {
            string location = "PostHandler:PostData";

            PostDataResp respObj = new PostDataResp();

            // Logged at debug level 10 for every request, before any check runs.
            LogUtil.getLogger().DebugLvl(location, 10, "Post data request for datasourceId {0} by user {1}", datasourceId, userId);

            try
            {
                //Start Verifying Credentials etc...
                if (datasourceId <= 0)
                {
                    // Reached for a zero or negative id, before any datasource lookup.
                    SetStatus(System.Net.HttpStatusCode.BadRequest);
                    respObj.httpStatus = (int)System.Net.HttpStatusCode.BadRequest;
                    respObj.error = AddMsgError(10627,
                        string.Format("Invalid datasource id provided"),
                        location);
                }
                else if (postData == null || postData.postType == SEPostType.postTypeNone)
                {
                    // Only a null payload or postTypeNone is rejected here with 10773; other
                    // unhandled types reach the factory and fail there with 10774.
                    SetStatus(System.Net.HttpStatusCode.BadRequest);
                    respObj.httpStatus = (int)System.Net.HttpStatusCode.BadRequest;
                    respObj.error = AddMsgError(10773,
                        string.Format("Insufficient post data information"),
                        location);
                }
                else
                {
                    // Looks up the datasource as seen by this user. A positive errorCode from the
                    // lookup is returned unchanged with 401.
                    DataSourceInfoWrap dsInfoWrap = (new DatasourceHandler().GetDataSourceInfoWrap(userId, datasourceId));
                    if (dsInfoWrap.error != null && dsInfoWrap.error.errorCode > 0)
                    {
                        respObj.httpStatus = (int)System.Net.HttpStatusCode.Unauthorized;
                        respObj.error = dsInfoWrap.error;
                        SetStatus(System.Net.HttpStatusCode.Unauthorized);
                    }
                    else
                    {
                        //check for postData permissions
                        if (dsInfoWrap.datasource != null && dsInfoWrap.datasource.dataSourceId == datasourceId &&
                        (
                            (dsInfoWrap.datasource.permissionIds != null &&
                             dsInfoWrap.datasource.permissionIds.Contains((int)PERMISSION.postData)) ||
                            DataSourceTypeInfo.AnyUserPost(dsInfoWrap.datasource.dataSourceType.ToString())
                        ))
                        {
                            // The lookup error is replaced by an empty Error, and the local error
                            // starts as that same object. The factory and validate may swap it,
                            // through ref, for the message that becomes respObj.error.
                            Error error = dsInfoWrap.error = new Error();

                            //Generate the URL with detailed url params
                            StringBuilder sbUrl = new StringBuilder(dsInfoWrap.datasource.solrUrl);

                            // When the factory or validation fails, respObj takes that error with
                            // a BadRequest status.
                            BasePostType instance = BasePostType.postTypeFactory(postData, inputQueryParams, dsInfoWrap.datasource, ref error);
                            // A null instance short-circuits the condition, so validate runs only
                            // on a built instance.
                            if (instance != null && instance.validate(ref error))
                            {
                                // The URL is solrUrl, then the handler path, then ? and the query.
                                // For a CSV post to datasource 5 with enablecommit=true, the query
                                // holds fm.ds=5 and softCommit=true.
                                sbUrl.Append(instance.getHandlerName()).Append("?").Append(instance.getAdditionalUrlParams() ?? String.Empty);
                                instance.getPostDataString();

                                //Post the data to SOLR with appropriate type of PostData handling
                                DM2WebLib.HttpUtil.HttpResp httpResp = DM2WebLib.HttpUtil.HttpPostString(
                                    new DM2WebLib.HttpUtil.HttpReq()
                                    {
                                        inputUrl = sbUrl.ToString(),
                                        contentType = instance.getContentType(),
                                        bodyData = instance.getPostDataString(),
                                        logReq = false,
                                        logResp = false
                                    });

                                // The index's status code becomes both the module status and the
                                // response status, and responseString is kept even when the post
                                // fails.
                                SetStatus(httpResp.statusCode);
                                respObj.httpStatus = (int)httpResp.statusCode;
                                respObj.responseString = httpResp.responseString;

                                //Log the response
                                if (httpResp.statusCode != System.Net.HttpStatusCode.OK)
                                {
                                    // Any status other than 200 counts as failure with 1013,
                                    // including other 2xx codes. The message uses the exception
                                    // text when HttpUtil supplied one.
                                    respObj.error = AddMsgError(1013,
                                        string.Format("Http exception. Message : {0} ",
                                        (httpResp.exception != null ? httpResp.exception.Message : "Unknown interval server problem")),
                                        location);
                                    return respObj;
                                }

                                // An explicit zero errorCode marks success for callers that test
                                // errorCode.
                                respObj.error = new Error() { errorCode = 0 };
                                LogUtil.getLogger().DebugLvl(location, 20, "Post successful. Response status code {0} and message {1}", httpResp.statusCode, httpResp.responseString);
                                return respObj;
                            }
                            else
                            {
                                SetStatus(System.Net.HttpStatusCode.BadRequest);
                                respObj.httpStatus = (int)System.Net.HttpStatusCode.BadRequest;
                                respObj.error = error;
                            }
                        }
                        else
                        {
                            // Reached when no datasource came back, or its id differs from the
                            // requested one, or it neither lists the postData permission nor has a
                            // type that AnyUserPost allows. Any of these gives 401 with 10627.
                            SetStatus(System.Net.HttpStatusCode.Unauthorized);
                            respObj.httpStatus = (int)System.Net.HttpStatusCode.Unauthorized;
                            respObj.error = AddMsgError(10627,
                                string.Format("Couldnt fetch Datasource information for id {0} and userid {1}", datasourceId, userId),
                                location);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the lookup, the building or the post ends here with 500 and
                // 1003, overwriting what was set before, and is logged.
                SetStatus(System.Net.HttpStatusCode.InternalServerError);
                respObj.httpStatus = (int)System.Net.HttpStatusCode.InternalServerError;
                respObj.error = AddMsgError(1003,
                    "Error in job processing.  Error Msg: " + ex.Message,
                    location);
                LogUtil.getLogger().logException(location, ex);
            }

            // Reached by every validation, lookup, permission and exception path; the paths that
            // post to the index return earlier.
            return respObj;
        }
    }
 }
