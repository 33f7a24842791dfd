/*
 * Supports HTTP calls to a search service: one method adds a configSet or template query parameter
 * for collection creation based on a schema type, and two methods read JSON REST responses,
 * passing any error code through SeaErrorCodeUtil.GetErrorCode and filling the caller's ref error
 * values. A private helper decides whether a JSON token counts as missing or empty. Both parsers
 * leave earlier errors alone: if errorMsg already holds text they return false and change nothing,
 * so a chain of calls keeps the first error.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public class SEAHttpUtils
    {
        /// <summary>
        /// A null, empty or whitespace schemaType adds nothing, and so does "default". Several
        /// index types share fsindexV2, and journalmbx and contentstorembx share journalmbxV2. Any
        /// unlisted value is sent as the template parameter, e.g. "abc" adds template=abc.
        /// NameValueCollection.Add appends, so calling this twice adds a second value under the
        /// same key.
        /// </summary>
        public static void AdditionalParamsForCollectionCreation(NameValueCollection urlParams, string schemaType)
        {
            if (!string.IsNullOrWhiteSpace(schemaType))
            {
                switch (schemaType)
                {
                    case "default": break;
                    case "fsindex":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                   
                    case "usermbx":
                        //additional parameters for mailbox archived emails by univeral archiving agent
                        urlParams.Add("configSet", "usermbxV2");
                        break;
                    case "journalmbx":
                    case "contentstorembx":
                        //additional parameters for journal mailbox archiving
                        urlParams.Add("configSet", "journalmbxV2");
                        break;

                    case "vmindex":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "vmindexversion":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "azuread":
                        urlParams.Add("configSet", "azureadindexV2");
                        break;
                        case "dynamic365":
                        urlParams.Add("configSet", "dynamic365indexV2");
                        break;
                    case "onedriveindex":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "sharepointindex":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "idxlogs":
                        urlParams.Add("configSet", "idxlogsV2");
                        break;
                    case "file":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;
                    case "teams":
                        //additional parameters for file system index
                        urlParams.Add("configSet", "fsindexV2");
                        break;

                    default:
                        //add the template type - it is a custom schema that is being created
                        urlParams.Add("template", schemaType);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when a non-empty response parses and either has no error object or has
        /// one whose code is zero or below. An empty or whitespace response returns false with the
        /// ref values unchanged.
        /// </summary>
        public static bool ParseCollectionRestResp(string restResp, ref int errorCode, ref string errorMsg)
        {
            // JObject.Parse throws when the text is not a JSON object, so malformed input surfaces
            // as an exception rather than a false result.
            JObject jObj = string.IsNullOrWhiteSpace(restResp) ? null : JObject.Parse(restResp);
            bool retVal = false;
            if (jObj != null && string.IsNullOrWhiteSpace(errorMsg))
            {
                int actualErrorCode = 0;

                if (!IsJTokenNullOrEmpty(jObj[SeaConstants.SchemaConsts.errorObj.ToString()]))
                {
                    // The assignment inside the condition keeps the raw code so it can be mapped
                    // together with the caller's existing errorCode.
                    if ((actualErrorCode = (int)jObj[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorCode.ToString()]) > 0)
                    {
                        errorCode = SeaErrorCodeUtil.GetErrorCode(actualErrorCode, errorCode);
                        errorMsg = (string)jObj[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                    }
                    else
                    {
                        // An error object whose code is zero or negative still counts as success.
                        retVal = true;
                    }
                }
                else
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the response has a non-empty error code field and its response
        /// field reads as true. The error code and message are copied only in that case. If the
        /// error code field is missing or empty, the result is false and the ref values stay as
        /// they were.
        /// </summary>
        public static bool ParseRoutingResp(string routingResp, ref int errorCode, ref string errorMsg)
        {
            bool doExecute = false;
            JObject jObj = string.IsNullOrWhiteSpace(routingResp) ? null : JObject.Parse(routingResp);
            if (jObj == null || !string.IsNullOrWhiteSpace(errorMsg))
            {
                doExecute = false; //don't overwrite the old errors
            }
            else if(!IsJTokenNullOrEmpty(jObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]))
            {
                errorCode = SeaErrorCodeUtil.GetErrorCode((int)jObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()], errorCode);
                errorMsg = (string)jObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                // bool.TryParse ignores case, and a missing or non-boolean value leaves doExecute
                // false, so the returned value is independent of the error fields set just above.
                bool.TryParse((string)jObj[SeaConstants.SEARESTRespConsts.response.ToString()], out doExecute);
            }
            return doExecute;
        }


        /// <summary>
        /// A missing token, a JSON null, an empty array or object, and an empty string all count as
        /// empty. A whitespace-only string or the number 0 counts as present, so {} is empty but "
        /// " is not.
        /// </summary>
        private static bool IsJTokenNullOrEmpty(JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
                   (token.Type == JTokenType.Null);
        }

    }
}
