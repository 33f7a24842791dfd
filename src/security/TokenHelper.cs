using System;
using DM2WebDB;

namespace com.pelvevel.biz.security
{
    public class TokenHelper
    {
        /// <summary>
        /// returns true if web context is not recognized in any call is triggered outside a web request.
        /// </summary>
        /// <returns></returns>
        public static Boolean IsValidWebContext()
        {
            // Inverts the service result, so true means there is no usable web context.
            return !CV.WebServer.Services.WebSessionInfoServiceImpl.TokenHelper.IsValidWebContext(CV.WebServer.Services.CVAsyncConsts.HttpContextAsyncLocal.Value);
        }

        /// <summary>
        /// returns back the value of the requested header from the web request. In case the value is not found, empty string is returned.
        /// </summary>
        /// <param name="key">Header key name</param>
        /// <returns>header value or empty string</returns>
        public static String GetWebRequestHeaderValue(string key)
        {
            string val = String.Empty;
            try
            {
            val = CV.WebServer.Services.WebSessionInfoServiceImpl.TokenHelper.GetWebRequestHeaderValue(CV.WebServer.Services.CVAsyncConsts.HttpContextAsyncLocal.Value, key);
            }
            catch
            {
                //does nothing as we need to return empty string in case the header or value is not found.
            }
            if (val == null)
                val = String.Empty;
            return val;
        }

        /// <summary>
        /// Returns the current token value as in the request.
        /// Token passed  in format QSDK token= QSDK:&lt;token&gt;
        /// Token passed in format for DM2 Token : DM2FileSystem:[ base64(sessionid, additionalObjInfo, SHA256 Hash( [additionalObjInfo + base64(sessionid,additionalObjInfo) ]))]
        /// Token passed in format SAML Token : SAML
        /// </summary>
        /// <returns>token string as in request header.</returns>
        public static String GetCurrentToken()
        {
            return CV.WebServer.Services.WebSessionInfoServiceImpl.TokenHelper.GetCurrentToken(CV.WebServer.Services.CVAsyncConsts.HttpContextAsyncLocal.Value);
        }

        public static string GetQSDKLoginToken()
        {
            return GetQSDKLoginToken(GetCurrentToken());
        }

        /// <summary>
        /// QSDK prefixes return the token part, SAML returns the whole authToken unchanged, and any
        /// other prefix returns the token part.
        /// </summary>
        public static string GetQSDKLoginToken(string authToken)
        {
            String tokenPrefix = String.Empty, token = String.Empty;
            CV.WebServer.Services.WebSessionInfoServiceImpl.TokenHelper.GetTokenParts(authToken, out tokenPrefix, out token);
            if (IsQSDKTokenType(tokenPrefix))
            {
                return token;
            }
            else if (string.Compare(tokenPrefix, "SAML", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return authToken;
            }
            return token;
        }

        /// <summary>
        /// returns back the token prefix part and the actual token, splitted on :
        /// </summary>
        /// <param name="authToken"></param>
        /// <param name="tokenPrefix"></param>
        /// <param name="token"></param>
        public static void GetTokenParts(String authToken, out String tokenPrefix, out String token)
        {
            CV.WebServer.Services.WebSessionInfoServiceImpl.TokenHelper.GetTokenParts(authToken, out tokenPrefix, out token);
        }

        /// <summary>
        /// Returns the tokenPrefix enuum for the passed string
        /// </summary>
        /// <param name="tokenPrefix"></param>
        /// <returns></returns>
        public static TokenType GetTokenTypeEnum(String tokenPrefix)
        {
            // Unknown or empty prefixes default to DM2, so callers that need a real DM2 prefix
            // must check separately, as IsDM2TokenType does for blank input.
            TokenType tokenType = TokenType.DM2;
            if (String.Compare(tokenPrefix, TokenType.DM2.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tokenType = TokenType.DM2;
            }
            else if (String.Compare(tokenPrefix, TokenType.QSDK.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tokenType = TokenType.QSDK;
            }
            else if (String.Compare(tokenPrefix, TokenType.QSDKONLY.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tokenType = TokenType.QSDKONLY;
            }
            else if (String.Compare(tokenPrefix, "SAML", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                tokenType = TokenType.SAMLTOKEN;
            }
            return tokenType;
        }

        /// <summary>
        /// Indicates if the passed authtoken is generated from db based auth api workflow or not.
        /// </summary>
        /// <returns></returns>
        public static Boolean HaQSDKSessionHelper(String tokenPrefix)
        {
            TokenType tokenType = GetTokenTypeEnum(tokenPrefix);
            // Because of the default, any unrecognised prefix also counts as having a session
            // helper.
            return (tokenType == TokenType.QSDK || tokenType == TokenType.QSDKONLY || tokenType == TokenType.DM2); // DM2 included because in that case there will be a token associated with currentsessioninformation with QSDKSessionHelper access
        }

        /// <summary>
        /// Indicates if the passed authtoken is generated from db based auth api workflow or not.
        /// </summary>
        /// <returns></returns>
        public static Boolean IsQSDKTokenType(String tokenPrefix)
        {
            TokenType tokenType = GetTokenTypeEnum(tokenPrefix);
            return (tokenType == TokenType.QSDK || tokenType == TokenType.QSDKONLY); 
        }

        /// <summary>
        /// Indicates if the passed authtoken is a DM2 token. True if so, false for other case.
        /// </summary>
        /// <returns></returns>
        public static Boolean IsDM2TokenType(String tokenPrefix)
        {
            // A non-blank but unrecognised prefix still reports DM2 through the default.
            if (!String.IsNullOrWhiteSpace(tokenPrefix) && GetTokenTypeEnum(tokenPrefix) == TokenType.DM2)
            {
                return true;
            }
                
            return false;
        }

        /// <summary>
        /// Returns the qsdkToken for tokens that are generated from DM2 api workflow and db based workflow.
        /// </summary>
        /// <returns></returns>
        public static String GetQsdkTokenForAnyTokenType()
        {
            const String funcName = "TokenHelper:GetQsdkToken";
            String qsdkToken;
            String authToken = TokenHelper.GetCurrentToken();

            String tokenPrefix, token;
            TokenHelper.GetTokenParts(authToken, out tokenPrefix, out token);

            if (IsDM2TokenType(tokenPrefix))
            {
                String sessionId = DM2WebLib.Utils.LogInInfo.GetSessionIdFromDM2Token(token);
                // The log branch runs when the lookup fails or returns a blank token and yields an
                // empty token; a successful lookup goes through GetQSDKLoginToken.
                if (!DM2WebDB.CommServ.QSDKSessionHelper.GetTokenForSession(sessionId, out qsdkToken) || String.IsNullOrWhiteSpace(qsdkToken))
                {
                    // This is not a critical error and can happen due to collate failures/ gateway switches.
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Couldnot fetch token for sessionId [{0}]", sessionId);
                    qsdkToken = String.Empty;
                }
                else
                {
                    qsdkToken = TokenHelper.GetQSDKLoginToken(qsdkToken);
                }
            }
            else
            {
                qsdkToken = TokenHelper.GetQSDKLoginToken(authToken);
            }

            return qsdkToken;
        }
    }
}
