/*
 * Calls a message-queue REST service found under the same base address as the content-preview
 * service. Each public method first gets that base from getContentPreviewUrl and appends a
 * /messagequeue endpoint with the queue name. It then sends a small JSON envelope built from
 * QUEUE_MSG, which holds a key, a status and a body of UTF-8 text in Base64. Errors are logged,
 * never rethrown, and come back as an error code in an XML-encoded CITaskMsgResp, as a
 * GenericResp, or as a null result. No state is kept between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using DM2WebLib;
using Utils = DM2WebLib.Utils;
using CustomGen = DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using System.Web;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.queue
{
    public class ActiveMQHandler
    {
        /// <summary>
        /// Endpoint suffixes end in "queueName=", so callers append the queue name exactly as
        /// given.
        /// </summary>
        private const string GET_MESSAGE_STR = "/messagequeue/GetMessages?queueName=";
        private const string ADD_MESSAGE_STR = "/messagequeue/Add?queueName=";
        /// <summary>
        /// Property read from each queued item in GetMessages to get its Base64 body.
        /// </summary>
        private const string BODY = "body";
        private const string APPLICATION_JSON = "application/json";
        /// <summary>
        /// Envelope template for string.Format, where doubled braces become literal braces and the
        /// placeholders are key, status and body, inserted verbatim. For example, key k1, status
        /// INDEXING and an empty body give {"key" : "k1", "status" : "INDEXING", "body" : ""}.
        /// </summary>
        private const string QUEUE_MSG = "{{\"key\" : \"{0}\", \"status\" : \"{1}\", \"body\" : \"{2}\"}}";
        /// <summary>
        /// Keeps the configured preview URL up to, but not including, its "/genPreview/" segment,
        /// so &lt;base&gt;/genPreview/&lt;rest&gt; yields &lt;base&gt;. A null setting or a missing
        /// segment makes Substring throw. The exception is logged and an empty string is returned,
        /// and every caller treats that as "Unable to get contentpreview url".
        /// </summary>
        private string getContentPreviewUrl()
        {
            const string funcName = "ActiveMQHandler:getContentPreviewBaseUrl";
            string contentPreviewBaseUrl = string.Empty;
            try
            {
                string contentPreviewUrl = dmConf.GetContentPreviewServiceURL(CustomGen.ExtractorServiceCallMode.home);
                contentPreviewBaseUrl = contentPreviewUrl.Substring(0, contentPreviewUrl.IndexOf("/genPreview/"));
            }
            catch (Exception e)
            {
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return contentPreviewBaseUrl;
        }

        /// <summary>
        /// Queues guid itself as the key, with status INDEXING and an empty body, and reports
        /// success only when the service echoes that same key back. A blank guid gives the same
        /// "Unable to get contentpreview url" error as a missing base address. The result is always
        /// an XML-encoded CITaskMsgResp.
        /// </summary>
        public string AddToQueue(string queueName, string guid)
        {
            const string funcName = "ActiveMQHandler:AddToQueue";
            AppMsg.CITaskMsgResp citaskMsgResp = new AppMsg.CITaskMsgResp();
            citaskMsgResp.status = new AppMsg.GenericResp();

            try
            {
                string response = string.Empty;
                string contentUrl = string.Empty;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrWhiteSpace(contentUrl) && !string.IsNullOrWhiteSpace(guid))
                {
                    contentUrl = contentUrl + ADD_MESSAGE_STR + queueName;
                    string queueMsg = string.Format(QUEUE_MSG, guid, ActiveMQMessageStatus.INDEXING.ToString(), string.Empty);
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 5, "Queue rest api [{0}].", contentUrl);
                    // The outcome is judged only from the returned string; the text placed in
                    // response is not inspected here.
                    string returnStr = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref response, true);

                    if (!string.IsNullOrEmpty(returnStr))
                    {
                        // A non-empty reply that differs from the key counts as failure, and the
                        // reply itself becomes the error message.
                        if (string.Compare(returnStr, guid) == 0)
                        {
                            Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Added to the queue. Reference ID: {0}", returnStr);
                            citaskMsgResp.referenceKey = returnStr;
                            citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.Success;
                        }
                        else
                        {
                            Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "returned reference key not matched {0}", returnStr);
                            citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                            citaskMsgResp.status.errorMessage = returnStr;
                        }
                    }
                    else
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while adding to queue, response : {0}", returnStr);
                        citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                        citaskMsgResp.status.errorMessage = returnStr;
                    }
                }
                else
                {
                    citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                    citaskMsgResp.status.errorMessage = "Unable to get contentpreview url.";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }
            }
            catch (Exception e)
            {
                citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                citaskMsgResp.status.errorMessage = e.Message;
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return XmlManagedMsg.XMLEncoder.encode(citaskMsgResp);
        }

        /// <summary>
        /// Decodes message as an XML CITaskMsgReq and gives it a fresh GUID as reference key, plus
        /// a restore path built from that key. It re-encodes the request and queues it,
        /// Base64-encoded, under the same key. The entity must carry a positive clientId or
        /// subclientId, otherwise InvalidArgument is returned and nothing is posted. Decoding
        /// errors are caught and reported as an internal error.
        /// </summary>
        public string Add(string queueName,string message)
        {
            const string funcName = "ActiveMQHandler:Add";
            AppMsg.CITaskMsgResp citaskMsgResp = new AppMsg.CITaskMsgResp();
            citaskMsgResp.status = new AppMsg.GenericResp();
            try
            {
                string response = string.Empty;
                string contentUrl = string.Empty;
                AppMsg.CITaskMsgReq citaskMsgReq = new AppMsg.CITaskMsgReq();
                XmlManagedMsg.XMLDecoder.ReadXml(message, citaskMsgReq);
                int subId = -1;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrWhiteSpace(contentUrl))
                {
                    contentUrl = contentUrl + ADD_MESSAGE_STR + queueName;
                    if (citaskMsgReq.entity != null && (citaskMsgReq.entity.clientId > 0 || citaskMsgReq.entity.subclientId > 0))
                    {
                        // A positive subclientId takes precedence over clientId. Client 3 with
                        // subclient 7 gives 7, and client 3 with subclient 0 gives 3.
                        subId = citaskMsgReq.entity.subclientId > 0 ? citaskMsgReq.entity.subclientId : citaskMsgReq.entity.clientId;

                        // The path becomes <restore folder>\CICache\<subId>\<new GUID>, so each
                        // queued request gets its own folder named by its key.
                        StringBuilder workDir = new StringBuilder(dmConf.getRestoreFolderPath());
                                                             
                        Guid refKey = Guid.NewGuid();
                        workDir.Append("\\");
                        workDir.Append("CICache");
                        workDir.Append("\\");
                        workDir.Append(subId.ToString());
                        workDir.Append("\\");
                        workDir.Append(refKey.ToString());
                        
                        citaskMsgReq.restorePath = workDir.ToString();

                        //make sure this reference key is the same one as the folder it points to
                        citaskMsgReq.referenceKey = refKey.ToString();

                        // Encoding happens only after restorePath and referenceKey are set, so the
                        // queued body carries both.
                        message = XmlManagedMsg.XMLEncoder.encode(citaskMsgReq);
                        byte[] messageBytes = Encoding.UTF8.GetBytes(message);

                        string queueMsg = string.Format(QUEUE_MSG, refKey.ToString(), ActiveMQMessageStatus.INDEXING.ToString(), Convert.ToBase64String(messageBytes));

                        Utils.LogUtil.getLogger().DebugLvl(funcName, 5, "Queue rest api [{0}].", contentUrl);

                        string returnStr = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref response, true);

                        if (!string.IsNullOrEmpty(returnStr))
                        {
                            if (string.Compare(returnStr, refKey.ToString()) == 0)
                            {
                                Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Added to the queue. Reference ID: {0}", returnStr);
                                
                                // Create the folder only after successfully posting the request to queue. otherwise it puts host under stress during the failed scenarios.
                                Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Creating folder path for the request folderId [{0}]. Folder Path [{1}] ", subId, workDir);
                                if (!CVDirectory.Exists(workDir.ToString()))
                                {
                                    CVDirectory.CreateDirectory(workDir.ToString());
                                }

                                // Both key and path are returned so the caller can find the folder
                                // just created. On any failure branch neither is set and no folder
                                // exists.
                                citaskMsgResp.referenceKey = returnStr;
                                citaskMsgResp.restorePath = workDir.ToString();
                                citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.Success;
                            }
                            else
                            {
                                Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "returned reference key not matched {0}", returnStr);
                                citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                                citaskMsgResp.status.errorMessage = returnStr;
                            }
                        }
                        else
                        {
                            Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while adding to queue, response : {0}", returnStr);
                            citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                            citaskMsgResp.status.errorMessage = returnStr;
                        }

                    }
                    else
                    {
                        // A missing or non-positive entity is the only case here reported as
                        // InvalidArgument rather than as an internal error.
                        citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InvalidArgument;
                        citaskMsgResp.status.errorMessage = "request.entity.clientId or request.entity.subclientId must be supplied";
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "entity.clientId or entity.subclientId must be supplied.");
                    }
                }
                else
                {
                    citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                    citaskMsgResp.status.errorMessage = "Unable to get contentpreview url.";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }

            }
            catch (Exception e)
            {
                citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                citaskMsgResp.status.errorMessage = e.Message;
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return XmlManagedMsg.XMLEncoder.encode(citaskMsgResp);
        }

        /// <summary>
        /// Re-posts a decoded request under its own existing referenceKey with the caller's status
        /// string, replacing the queued body with the re-encoded request. Unlike Add, it assigns no
        /// new key or path. The key is copied into the response before any check, so failure
        /// responses still report it.
        /// </summary>
        public string Update(string queueName, string status, string message)
        {
            const string funcName = "ActiveMQHandler:Update";
            string response = string.Empty;
            AppMsg.CITaskMsgResp citaskMsgResp = new AppMsg.CITaskMsgResp();
            citaskMsgResp.status = new AppMsg.GenericResp();
            try
            {
                string returnStr = string.Empty;
                string contentUrl = string.Empty;
                AppMsg.CITaskMsgReq citaskMsgReq = new AppMsg.CITaskMsgReq();
                XmlManagedMsg.XMLDecoder.ReadXml(message, citaskMsgReq);
                citaskMsgResp.referenceKey = citaskMsgReq.referenceKey;

                contentUrl = getContentPreviewUrl();

                if (string.IsNullOrEmpty(contentUrl))
                {
                    citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                    citaskMsgResp.status.errorMessage = "Unable to get contentpreview url.";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                    return XmlManagedMsg.XMLEncoder.encode(citaskMsgResp);
                }
                // The URL is checked before the entity, so a missing base address is reported even
                // when the entity is also invalid.
                contentUrl = contentUrl + "/messagequeue/Update?queueName=" + queueName;
                if (citaskMsgReq.entity != null && (citaskMsgReq.entity.clientId > 0 || citaskMsgReq.entity.subclientId > 0))
                {
                    string queueMsg = QUEUE_MSG;
                    message = XmlManagedMsg.XMLEncoder.encode(citaskMsgReq);
                    byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                    queueMsg = string.Format(queueMsg, citaskMsgReq.referenceKey, status, Convert.ToBase64String(messageBytes));

                    Utils.LogUtil.getLogger().DebugLvl(funcName, 5, "Queue rest api [{0}].", contentUrl);

                    returnStr = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref response, true);

                    if (!string.IsNullOrEmpty(returnStr))
                    {
                        if (string.Compare(returnStr, citaskMsgReq.referenceKey.ToString()) == 0)
                        {
                            Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Updated in the queue. Reference ID: {0}", returnStr);
                            citaskMsgResp.referenceKey = returnStr;
                            citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.Success;
                        }
                        else
                        {
                            Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "returned reference key not matched {0}", returnStr);
                            citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                            // Unlike Add and AddToQueue, a mismatched reply is reported with a
                            // fixed message rather than the reply text.
                            citaskMsgResp.status.errorMessage = "Returned reference key not matched.";
                        }
                    }
                    else
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while updating to queue, response : {0}", returnStr);
                        citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                        citaskMsgResp.status.errorMessage = returnStr;
                    }

                }
                else
                {
                    citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InvalidArgument;
                    citaskMsgResp.status.errorMessage = "request.entity.clientId or request.entity.subclientId must be supplied";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "entity.clientId or entity.subclientId must be supplied.");
                }
            }
            catch (Exception e)
            {
                citaskMsgResp.status.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                citaskMsgResp.status.errorMessage = e.Message;
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return XmlManagedMsg.XMLEncoder.encode(citaskMsgResp);
        }

        /// <summary>
        /// Fetches one message by key by posting an envelope with only the key set, then decodes
        /// the reply from Base64 as UTF-8 text. Returns null when the base address is missing, the
        /// reply is empty, or the request throws. If the reply is not valid Base64,
        /// FromBase64String throws after message already holds the raw reply, so that raw reply is
        /// returned.
        /// </summary>
        public string GetMessage(string queueName, string id)
        {
            const string funcName = "ActiveMQHandler:GetMessage";
            string message = null;
            try
            {
                string response = string.Empty;
                string contentUrl = string.Empty;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrEmpty(contentUrl))
                {
                    contentUrl = contentUrl + "/messagequeue/GetMessage?queueName=" + queueName;
                    string queueMsg = QUEUE_MSG;
                    queueMsg = string.Format(queueMsg, id, string.Empty, string.Empty);

                    Utils.LogUtil.getLogger().DebugLvl(funcName, 10, "Queue rest api [{0}].", contentUrl);

                    message = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref response, true);

                    if (!string.IsNullOrEmpty(message))
                    {
                        byte[] data = Convert.FromBase64String(message);
                        message = Encoding.UTF8.GetString(data);
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 10, "Got message [{0}].", message);
                    }
                    else
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Failed while getting from queue, referenceKey : {0}", id);
                    }
                }
                else
                {
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }

            }
            catch (Exception e)
            {
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return message;
        }

        /// <summary>
        /// Dequeues a message by key. Success sets no code and leaves whatever a new GenericResp
        /// holds, whereas AddMessage sets Success explicitly. An empty reply gives GenericalError,
        /// while a missing base address or an exception gives InternalErrorBegins.
        /// </summary>
        public AppMsg.GenericResp DeleteMessage(string queueName, string id)
        {
            const string funcName = "ActiveMQHandler:DeleteMessage";
            string returnStr = string.Empty;
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            
            try
            {
                string httpResponse = string.Empty;
                string contentUrl = string.Empty;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrEmpty(contentUrl))
                {
                    contentUrl = contentUrl + "/messagequeue/Dequeue?queueName=" + queueName;
                    string queueMsg = QUEUE_MSG;
                    queueMsg = string.Format(queueMsg, id, string.Empty, string.Empty);

                    returnStr = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref httpResponse, true);

                    if (!string.IsNullOrEmpty(returnStr))
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Message deleted {0}", returnStr);
                    }
                    else
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while dequeuing from queue, response : {0}", returnStr);
                        response.errorCode = (int)IdxStrConstants.IdxStrCodes.GenericalError;
                        response.errorMessage = returnStr;
                    }
                }
                else
                {
                    response.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                    response.errorMessage = "Unable to get contentpreview url.";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }
            }
            catch (Exception e)
            {
                response.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                response.errorMessage = e.Message;
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return response;
        }

        /// <summary>
        /// GETs every message in a queue. The reply must be a JSON array of string items, each
        /// itself JSON with a body holding Base64 UTF-8 text. Items whose body is missing or blank,
        /// or decodes to blank text, are skipped. Returns null, not an empty list, when nothing was
        /// collected. An exception part-way, such as a non-string item failing the JValue cast,
        /// returns the messages collected before it.
        /// </summary>
        public List<string> GetMessages(string queueName)
        {
            const string funcName = "ActiveMQHandler:GetMessages";
            List <string> messages = null;
            try
            {
                string response = string.Empty;
                string contentUrl = string.Empty;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrWhiteSpace(contentUrl))
                {
                    contentUrl = contentUrl + GET_MESSAGE_STR + queueName;

                    Utils.LogUtil.getLogger().DebugLvl(funcName, 5, "Queue rest api [{0}].", contentUrl);

                    string returnStr = HttpUtil.Get(contentUrl, ref response, true);

                    if (!string.IsNullOrEmpty(returnStr))
                    {
                        // The array is parsed once, so reusing returnStr for decoded text below
                        // does not disturb the loop.
                        Newtonsoft.Json.Linq.JArray items = Newtonsoft.Json.Linq.JArray.Parse(returnStr);

                        foreach (Newtonsoft.Json.Linq.JToken item in items)
                        {
                            JValue jsonItem = (JValue)item;
                            if (jsonItem.Value != null)
                            {
                                // Each item's string value is parsed again as JSON; Value<string>
                                // yields null when there is no body property, and that item is
                                // then skipped.
                                string message = JToken.Parse(jsonItem.Value.ToString()).Value<string>(BODY);
                                if (!string.IsNullOrWhiteSpace(message))
                                {
                                    // The list is created only when the first body is found, so a
                                    // null result means no messages.
                                    if (messages == null)
                                        messages = new List<string>();
                                    byte[] data = Convert.FromBase64String(message);
                                    returnStr = Encoding.UTF8.GetString(data);
                                    if(!string.IsNullOrWhiteSpace(returnStr))
                                    {
                                        messages.Add(returnStr);
                                    }                                    
                                }
                            }
                        }
                    }
                    else
                    {
                        // Logs the text placed in response by the call, since returnStr is empty
                        // here.
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while getting from queue, Error : {0}", response);
                    }
                }
                else
                {
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }

            }
            catch (Exception e)
            {
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return messages;
        }

        /// <summary>
        /// Queues caller-supplied text under the caller's id with status INDEXING, encoding the
        /// text as UTF-8 Base64. The response starts as Success and is only downgraded. Any
        /// non-empty reply counts as success without being compared to id, unlike AddToQueue and
        /// Add. A null message makes GetBytes throw, which is reported as an internal error.
        /// </summary>
        public AppMsg.GenericResp AddMessage(string queueName, string id, string message)
        {
            const string funcName = "ActiveMQHandler:AddMessage";
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            response.errorCode = (int)IdxStrConstants.IdxStrCodes.Success;
            try
            {
                string httpResponse = string.Empty;
                string contentUrl = string.Empty;

                contentUrl = getContentPreviewUrl();

                if (!string.IsNullOrWhiteSpace(contentUrl))
                {
                    contentUrl = contentUrl + "/messagequeue/Add?queueName=" + queueName;
                    byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                    string queueMsg = string.Format(QUEUE_MSG, id, ActiveMQMessageStatus.INDEXING.ToString(), Convert.ToBase64String(messageBytes));

                    Utils.LogUtil.getLogger().DebugLvl(funcName, 5, "Queue rest api [{0}].", contentUrl);
                    
                    string returnStr = HttpUtil.Post(contentUrl, queueMsg, APPLICATION_JSON, ref httpResponse, true);

                    if (!string.IsNullOrEmpty(returnStr))
                    {
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Added to the queue. Response: {0}", returnStr);
                    }
                    else
                    {
                        // On an empty reply, the error message is the text the call placed in
                        // httpResponse, not the empty reply.
                        Utils.LogUtil.getLogger().DebugLvl(funcName, 2, "Failed while adding to queue. Error {0}", httpResponse);
                        response.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                        response.errorMessage = httpResponse;
                    }
                }
                else
                {
                    response.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                    response.errorMessage = "Unable to get contentpreview url.";
                    Utils.LogUtil.getLogger().DebugLvl(funcName, 1, "Unable to get contentpreview url.");
                }

            }
            catch (Exception e)
            {
                response.errorCode = (int)IdxStrConstants.IdxStrCodes.InternalErrorBegins;
                response.errorMessage = e.Message;
                Utils.LogUtil.getLogger().logException(funcName, e);
            }
            return response;
        }
    }
}
