using System;
using System.Diagnostics;
using System.IO;

using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using com.pelvevel.biz.common;
using com.pelvevel.biz.container;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using com.pelvevel.biz.service;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.security;
using System.Collections.Generic;
using DM2WebLib.Utils;
using PreviewFields = DM2ContentIndexingMsg.PreviewFields;

namespace com.pelvevel.biz.search
{
    // This class is called from various portals to get the contents of the document and to display in PreviewArea.
    public class ViewSourceWrapper
    {
        /// <summary>
        /// Builds a fresh request and wrapper per call, so nothing is shared between callers. The
        /// result is cast to string, which holds because this request never sets the thumbnail
        /// flag.
        /// </summary>
        public string GetDocPreview(string userDN, int mode, string docid, int cloudId = 0, string keyword = "", int returnType = 0, bool replaceImg = true, string attachmentId = "")
        {
            ViewSourceWrapper viewSourceWrapper = new ViewSourceWrapper();
            PreviewRequest fullRequest = new PreviewRequest();
            fullRequest.userName = userDN;
            fullRequest.siteMode = mode;
            fullRequest.IsImageToBeReplaced = replaceImg;
            return (string)viewSourceWrapper.getPreview(docid, string.Empty, cloudId, keyword, 0, string.Empty, attachmentId, returnType, string.Empty, 0, false, fullRequest);
        }

        /// <summary>
        /// Gets the thumbnail image associated with a document.
        /// </summary>
        /// <param name="userDN">User distinguished name</param>
        /// <param name="mode">Site mode calling the preview</param>
        /// <param name="docid">Content ID of the document</param>
        /// <param name="cloudId">Cloud ID of the engine in which indexed</param>
        /// <param name="afid">Archive file ID of the document</param>
        /// <param name="keyword">Keyword search provided for highlighting the keyword in file</param>
        /// <param name="returnType">Type of the response to return</param>
        /// <param name="replaceImg">Replace image</param>
        /// <param name="attachmentId">ID of the attached document</param>
        /// <param name="itemSize">Size of the item, used when no content ID is given</param>
        /// <param name="mtm">Modified time of the item, used when no content ID is given</param>
        /// <param name="itemPath">Path of the item, used when no content ID is given</param>
        /// <param name="clientId">Client ID of the item, used when no content ID is given</param>
        /// <param name="getFullImage">Whether the full image is requested</param>
        /// <returns></returns>
        public byte[] GetThumbnail(string userDN, int mode, string docid, int cloudId = 0, long afid = 0, string keyword = "", int returnType = 0, bool replaceImg = true, string attachmentId = "", long itemSize=0, int mtm=0, string itemPath="", int clientId=0, bool getFullImage=false)
        {
            ViewSourceWrapper viewSourceWrapper = new ViewSourceWrapper();
            PreviewRequest fullRequest = new PreviewRequest();
            fullRequest.userName = userDN;
            fullRequest.siteMode = mode;
            fullRequest.IsImageToBeReplaced = replaceImg;
            fullRequest.isFullImageReq = getFullImage;
            fullRequest.isThumbNailReq = true;

            // Site mode zero skips the access check, so getPreview neither requires a legal hold
            // nor a review set nor builds a security query.
            if (mode == 0)
            {
                fullRequest.SecuredPreview = false;
            }
            // Without a content ID, these four item properties let getPreview build a hash in its
            // place. All four are always set here, even when they keep their zero or empty
            // defaults.
            if(string.IsNullOrEmpty(docid))
            {
                fullRequest["ITEM_SIZE"] = itemSize;
                fullRequest["ITEM_PATH"] = itemPath;
                fullRequest["MODIFIED_TIME"] = mtm;
                fullRequest["CLIENT_ID"] = clientId;
            }
            // The thumbnail flag makes getPreview return the image bytes, which makes this cast
            // valid. On failure the result is null.
            return (byte[])viewSourceWrapper.getPreview(docid, string.Empty, cloudId, keyword, 0, string.Empty, attachmentId, returnType, string.Empty, afid, false, fullRequest);
        }

        public string GetContentPreview(PreviewRequest oPreviewRequest)
        {
            // A client type set by the caller is kept. Only a missing one defaults to the web
            // client bookmark.
            if(!oPreviewRequest.hasParamInMap(ConstantStrings.PreviewClientType))
            {
                oPreviewRequest[ConstantStrings.PreviewClientType] = PreviewClient.WebClientBookmark.ToString();
            }
            // The response type is forced to 1 only when the colour word field is absent.
            // Otherwise the caller's value is passed on.
            if (!oPreviewRequest.hasParamInMap(PreviewFields.PREVIEW_HTML_COLOR_ENGLISH_WORDS.ToString()))
            {
                oPreviewRequest.PreviewResponseType = 1;
            }
            return (string)getPreview(oPreviewRequest.documentId, string.Empty, oPreviewRequest.CloudId, oPreviewRequest.getStringProperty("keyword"), 0, string.Empty, oPreviewRequest.attachment, oPreviewRequest.PreviewResponseType, string.Empty, oPreviewRequest.ArchiveFileId, false, oPreviewRequest);
        }

        public string GetContentPreviewAsXML(PreviewRequest oPreviewRequest)
        {
            // The response type and client type are always overwritten, unlike GetContentPreview,
            // so the caller's values for these are ignored.
            oPreviewRequest.PreviewResponseType = 1;
            oPreviewRequest[ConstantStrings.PreviewClientType] = PreviewClient.WebClientBookmark.ToString();
            return (string)getPreview(oPreviewRequest.documentId, string.Empty, oPreviewRequest.CloudId, oPreviewRequest.getStringProperty("keyword"), 0, string.Empty, oPreviewRequest.attachment, 1, string.Empty, oPreviewRequest.ArchiveFileId, false, oPreviewRequest);
        }

        /// <summary>
        /// Gets the preview content of an indexed document.
        /// </summary>
        /// <param name="docId">id of the document to be fetched</param>
        /// <param name="cloudId">cloud where the document is indexed</param>
        /// <param name="keyword">keyword</param>
        /// <param name="pageSize">pagination page size</param>
        /// <returns>preview content of the document as string, or the image as byte[] for thumbnail requests</returns>
        public object getPreview(string docId, string engineName, int cloudId, string keyword, int pageSize, string charset, string attachmentId, int returnValue, string htmlLink, long afileId, bool fullView = false, PreviewRequest fullRequest = null)
        {
            string TAG = "ViewSourceWrapper:getPreview";
            string _mergeContent = string.Empty;
            byte[] _imageContent = null;

            EvDebugDM2Wrapper _logger = GlobalInitializer.getLogger();
            // This flag decides the return type: byte array for thumbnails, string otherwise.
            // Callers cast the result on that basis.
            bool bThumbNailReq = fullRequest != null ? fullRequest.isThumbNailReq : false;

            try
            {
                _logger.DebugLvl(TAG, 5, "Engine name: [{0}]. cloudId: [{1}], docId [{2}], afileId [{3}], thumbnailReq [{4}] ", engineName, cloudId, docId, afileId, bThumbNailReq);

                // Content ID is not given: evaluate it from the item properties
                if (string.IsNullOrEmpty(docId) && fullRequest != null)
                {
                    // ITEM_SIZE is not checked here. If it is missing, the value read from the
                    // request, not a caller's size, goes into the hash. If any checked property is
                    // missing, docId stays empty and the lookup goes on with it.
                    if (fullRequest.hasParamInMap("ITEM_PATH") && fullRequest.hasParamInMap("MODIFIED_TIME") && fullRequest.hasParamInMap("CLIENT_ID"))
                    {
                        _logger.DebugLvl(TAG, 3, "Contentid argument is not provided. Attempting to evaluate based on path [{0}] and other values", fullRequest.getStringProperty("ITEM_PATH"));
                        docId = IndexUtil.ConstructItemHash(fullRequest.getLongProperty("ITEM_SIZE"), fullRequest.getIntProperty("MODIFIED_TIME"), fullRequest.getStringProperty("ITEM_PATH"), fullRequest.getIntProperty("CLIENT_ID"));
                        _logger.DebugLvl(TAG, 3, "Pseudo GUID value evaluated: [{0}]", docId);
                    }
                    else
                    {
                        _logger.DebugLvl(TAG, 1, "Some of required properties are not sent in input request: ITEM_PATH, MODIFIED_TIME, SUBCLIENT_ID, and COMMCELL_ID or COMMCELL_NUMBER");
                        _logger.DebugLvl(TAG, 1, "Value of properties are ITEM_PATH:[{0}], MODIFIED_TIME:[{1}], CLIENT_ID:[{2}]", fullRequest.getStringProperty("ITEM_PATH"), fullRequest.getStringProperty("MODIFIED_TIME"), fullRequest.getStringProperty("CLIENT_ID"));
                    }
                }

                // The legal hold takes precedence over the review set, and the review set over the
                // plain security query. Only one of the three applies.
                if (fullRequest != null && fullRequest.SecuredPreview)
                {
                    if (!string.IsNullOrEmpty(fullRequest.LegalHoldID))
                    {
                        // Getting items in Legal Hold case. Check for legal hold item backup having this item with legalhold case ID received from request.
                        if (new dmLegalHoldItemsToBackup().IsItemExistsInLegalHold(fullRequest.ResultItemID, fullRequest.LegalHoldID))
                        {
                            _logger.DebugLvl(TAG, 4, "User " + fullRequest.userName + " has access to the item via legal hold.. preview is allowed.");

                            // Clearing both flags lets the engine return the item without a
                            // per-user security filter, because access has already been proven
                            // through the hold.
                            fullRequest.SecuredPreview = false;
                            fullRequest.SecuredStrictly = false;
                        }
                        else
                        {
                            _logger.DebugLvl(TAG, 1, "Preview not allowed as item with ID [" + fullRequest.ResultItemID + "] doesn't exist in legal hold [" + fullRequest.LegalHoldID + "]");
                            _mergeContent = DM2WebLib.Constants.PREVIEW_NOT_AUTHORIZED;
                            // Returns the not-authorized text without throwing. For a thumbnail
                            // request this string, not a byte array, reaches the caller's cast.
                            return _mergeContent;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(fullRequest.ReviewSetID))
                        {
                            int containerId = new dmContainer().GetContainerId(fullRequest.ReviewSetID);

                            // Get search request for the selected document ID in Review Set
                            DM2ContentIndexingMsg.CVSearchReq ocvSearchReq = ReviewSetSearchImpl.GetSearchRequest(new List<string> { fullRequest.documentId }, containerId, true);
                            // Convert inpout from Sapi to Rest
                            DM2ContentIndexingDataContract.CVSearchReq ocvSearchReqRest = new DM2ContentIndexingDataContract.CVSearchReq();
                            // Moves the message form of the request into the REST data contract,
                            // which is the form GetItems accepts.
                            ocvSearchReqRest = GenericConverter.Convert(ocvSearchReq, ocvSearchReq.GetType(), ocvSearchReqRest.GetType()) as DM2ContentIndexingDataContract.CVSearchReq;
                            // Document is exposed ONLY via Case Management service, and that too based on access rights. If user has access to 
                            // the document, then we will get the document here, otherwise we don't.
                            var result = new ContainerManagement().GetItems(ocvSearchReqRest);
                            // Any non-empty result counts as proof of access, since the service
                            // returns the item only to users with rights to it.
                            if (result != null && result.searchResult != null && result.searchResult.resultItem != null && result.searchResult.resultItem.Count > 0)
                            {
                                _logger.DebugLvl(TAG, 4, "User {0} has access to the document with ID [{1}] in review set #{2}, so user is allowed to get preview"
                                                        , fullRequest.userName, fullRequest.documentId, containerId);
                                fullRequest.SecuredPreview = false;
                                fullRequest.SecuredStrictly = false;
                            }
                            else
                            {
                                _logger.DebugLvl(TAG, 4, "Either review set #{0} does not have the document with ID [{1}] or user {2} does not have access."
                                                    , containerId, fullRequest.documentId, fullRequest.userName);
                                _mergeContent = DM2WebLib.Constants.PREVIEW_NOT_AUTHORIZED;
                                return _mergeContent;
                            }
                        }
                        else
                        {
                            var oSearchImpl = new SearchImpl();
                            // In the default case the preview keeps its secured flags, and the
                            // engine receives a query limited to what this user may see.
                            fullRequest.securityQuery = oSearchImpl.GetSecuredSearchQuery(fullRequest.siteMode, fullRequest.userName, fullRequest.AppTypeId, fullRequest.SubClientId);
                        }
                    }
                }

                // A non-blank link fetches the preview from that URL and bypasses the index engine
                // entirely. For a thumbnail request the image stays null.
                if (!string.IsNullOrEmpty(htmlLink) && htmlLink.Trim().Length > 0)
                {
                    // Statement checks to see if the html link is available (http://). Then goes ahead and 
                    // gets the preview content from the doc in the link.
                    _logger.DebugLvl(TAG, 2, " Html Link : [{0}]", htmlLink);
                    string sErrorInfo = string.Empty;
                    string sPreviewSuccessLink = string.Empty;
                    _mergeContent = Utils.GetResponseString(new PreviewURL { url = htmlLink }, ref sErrorInfo, ref sPreviewSuccessLink);
                }
                else
                {
                    bool isDefaultIndex = false;
                    // Only when neither engine nor cloud is given, the archive file ID may select
                    // an index server. Otherwise the caller's choice is kept.
                    if (string.IsNullOrWhiteSpace(engineName) && cloudId <= 0)
                    {
                        //engineName and cloudId are not set by caller
                        isDefaultIndex = true;
                        if (afileId > 0)
                        {
                            int tmpCloudId = dmSecurity.GetCloudIdForArchFile(afileId);
                            if (tmpCloudId > 0)
                            {
                                _logger.DebugLvl(TAG, 5, " Retrieved cloudId [{0}] for afileId[{1}] and documentId [{2}]", tmpCloudId, afileId, docId);
                                cloudId = tmpCloudId;
                                isDefaultIndex = false; //Found Index server for this afid
                            }
                        }
                    }

                    //Get Provider server
                    DM2ContentIndexingMsg.CIServer cIServer = null;
                    // The engine name is tried before the cloud ID. A missing server, a blank URL,
                    // or a provider other than Solr falls back to the default index.
                    if (!isDefaultIndex)
                    {
                        if (!string.IsNullOrEmpty(engineName))
                            cIServer = CIServerImpl.getCIServerByEngineName(engineName);

                        if (cIServer == null && cloudId > 0)
                            cIServer = CIServerImpl.getCIServerByCloudId(cloudId);

                        if (cIServer == null || string.IsNullOrWhiteSpace(cIServer.cIServerURL) ||
                            //For Now only Solr is supported
                            cIServer.type != DM2ContentIndexingMsg.SearchProvider.SOLR)
                            isDefaultIndex = true;                            
                    }

                    var SEimpl = new SolrEngine();
                    SEimpl.FullRequest = fullRequest;
                    // Clearing these makes the engine use its default index rather than a
                    // half-resolved server.
                    if (isDefaultIndex)
                    {
                        engineName = string.Empty;
                        cloudId = 0;
                    }
                    else
                    {
                        //Pass used index server detail to preview request to complete request at host level
                        SEimpl.ServerName = cIServer.cIServerURL;
                    }

                    if (bThumbNailReq)
                    {
                        _imageContent = (byte[])SEimpl.GetPreview(docId, engineName, cloudId, keyword, pageSize, charset, attachmentId, returnValue, fullRequest);
                    }
                    else
                    {
                        _mergeContent = (string)SEimpl.GetPreview(docId, engineName, cloudId, keyword, pageSize, charset, attachmentId, returnValue, fullRequest);
                    }
                }
            }
            catch (InvalidSiteModeException e)
            {
                // For this exception only, its message is returned as the preview text. Other
                // errors give an empty string, or null for thumbnails.
                GlobalInitializer.getLogger().logException(TAG, e);
                //Site mode cannot be invalid, so returning the exception message
                _mergeContent = e.Message;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }

            // The return type follows the thumbnail flag, not the value that was actually filled.
            if (!bThumbNailReq)
                return _mergeContent;
            else
                return _imageContent;
        }

        /// <summary>
        /// Fetch the compressed Context Indexing preview from new pelvevel agents(Exchane..etc) instead of fetching it from siteroot on fly.
        /// If it is not available in the shared location, we will fallback to old way of fetching the preview from Siteroot files
        /// </summary>
        /// <param name="previewReq"></param>
        /// <returns></returns>
        public string GetCIPreviewOfNewAgent(PreviewRequest previewReq)
        {
            // An empty result means no stored compressed preview was usable, and the caller is
            // expected to fall back to the on-demand preview.
            string htmlPreviewContent = string.Empty;
            try
            {
                string sPreviewShareFilePath = string.Empty;
                bool isBestPreviewFilepresent = false;

                GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 2, "Looking up index server to check if item is CIed and get the preview path");
                DM2ContentIndexingMsg.CVSearchResp oSearchResp = new DM2ContentIndexingMsg.CVSearchResp();
                Stopwatch operatingStopWatch = new Stopwatch();

                GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 4, "appId = [{0}], contentid = [{1}]", previewReq.SubClientId, previewReq.documentId);

                List<string> requiredFields = new List<string>();
                // Only the preview path and owner are fetched. Both are required before the share
                // file is read.
                requiredFields.Add("PREVIEW_PATH");
                requiredFields.Add("CVOWNER");

                /**CVSearchReq for CI index server content search*/
                DM2ContentIndexingMsg.CVSearchGroup oCVSearchGroup = new DM2ContentIndexingMsg.CVSearchGroup();
                oCVSearchGroup.filter = new DM2ContentIndexingMsg.CVSearchFilter
                {
                    interFilterOP = DM2ContentIndexingMsg.IRBooleanOperator.AND //hide/unhide filter operator
                };
                oCVSearchGroup.filter.filters = new List<DM2ContentIndexingMsg.FieldValue>();

                // Matches on content ID, restricted to visible items, with the two filters joined
                // by AND.
                DM2ContentIndexingMsg.FieldValue fvAppId = new DM2ContentIndexingMsg.FieldValue()
                {
                    field = "CONTENTID",
                    fieldValues = new DM2ContentIndexingMsg.Value()
                    {
                        values = new List<string>() { previewReq.documentId }
                    }
                };
                oCVSearchGroup.filter.filters.Add(fvAppId);

                DM2ContentIndexingMsg.FieldValue fvIsVisible = new DM2ContentIndexingMsg.FieldValue
                {
                    field = "IS_VISIBLE",
                    fieldValues = new DM2ContentIndexingMsg.Value()
                    {
                        values = new List<string>() { "true" }
                    }
                };
                oCVSearchGroup.filter.filters.Add(fvIsVisible);

                Dictionary<string, string> queryparameters = null;

                if (!string.IsNullOrEmpty(previewReq.itemPath))
                {
                    // When the path yields a mailbox GUID, it is passed as the routing key to
                    // target the index shard for that mailbox.
                    string sPSTGuid = DM2WebLib.Utils.ExchangeUtil.GetMailboxGUIDFromPath(previewReq.itemPath);
                    if (!string.IsNullOrEmpty(sPSTGuid))
                    {
                        if (queryparameters == null)
                        {
                            queryparameters = new Dictionary<string, string>();
                        }

                        queryparameters["INDEX_ROUTING_KEY"] = sPSTGuid;
                    }
                }

                operatingStopWatch.Start();
                // Requests at most one row starting at zero, and only the first hit is used.
                oSearchResp = new SearchImpl().Search(new List<int> { previewReq.SubClientId }, oCVSearchGroup, requiredFields, 0, 1, queryparameters);
                operatingStopWatch.Stop();
                GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 1, "Time taken for Analytics engine search request [{0}]", operatingStopWatch.ElapsedMilliseconds);
                operatingStopWatch.Reset();

                DM2ContentIndexingMsg.GResultItem _resultItem = null;
                if (oSearchResp.searchResult != null && oSearchResp.searchResult.resultItem != null && oSearchResp.searchResult.resultItem.Count > 0)
                {
                    _resultItem = oSearchResp.searchResult.resultItem[0];
                }

                String sOwner = string.Empty;
                if (_resultItem != null && _resultItem.appSpecific != null && _resultItem.appSpecific.eMail != null)
                {
                    sOwner = _resultItem.appSpecific.eMail.owner;
                }

                if (_resultItem != null && _resultItem.customProperties != null && _resultItem.customProperties.nameValues != null)
                {
                    //Fetch BestPreview path value
                    int bestPreviewIndex = _resultItem.customProperties.nameValues.FindIndex(value => value.name.Equals("PREVIEW_PATH"));
                    if (bestPreviewIndex != -1)
                    {
                        sPreviewShareFilePath = _resultItem.customProperties.nameValues[bestPreviewIndex].value;
                    }
                }

                GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 2, "Preview Path :{0}  cvowner:{1}", sPreviewShareFilePath, sOwner);
                if (string.IsNullOrEmpty(sPreviewShareFilePath) || string.IsNullOrEmpty(sOwner))
                {
                    GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 1, "Could not get Preview Path {0} / cvowner {1} for document Id :{2}.. Falling back to OnDemandPreview",
                                                        sPreviewShareFilePath, sOwner, previewReq.documentId);
                }
                else if (SearchUtils.IsCompressedPreview(sPreviewShareFilePath) == false)
                {
                    GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 1, "Preview in share path is not compressed preview . Falling back to OnDemandPreview", previewReq.documentId);
                }
                else
                {
                    isBestPreviewFilepresent = true;
                    //CVPreviewPath.BasePreviewPath(i.e SharePath:+ Owner) will not be set by Exchange.
                    //Prepend best preview share path and owner to the Path returned by AnalyticsEngine.
                    sPreviewShareFilePath = Path.Combine(CVPreviewPath.GetPreviewPathObject(previewReq.SubClientId, sOwner).BasePreviewPath, sPreviewShareFilePath.TrimStart('\\'));
                    GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 5, "Found compressed preview in share path {0}  ", sPreviewShareFilePath);
                }

                if (isBestPreviewFilepresent)
                {
                    //Process compressed best preview from prepared share path
                    GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 5, "Reading from preview file stored at {0}", sPreviewShareFilePath);
                    htmlPreviewContent = new PreviewProcessor(sPreviewShareFilePath, previewReq.attachmentFileName).processPreview(previewReq);
                }
            }
            catch (Exception exception)
            {
                // Only the message is logged and an empty string is returned, which sends the
                // caller to the fallback.
                GlobalInitializer.getLogger().DebugLvl("ViewSourceWrapper::GetCIPreviewOfNewAgent", 1, "Exception in fetch CI preview {0}", exception.Message);
            }
            return htmlPreviewContent;

        }
    }

}
