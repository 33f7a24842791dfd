/*
 * Drives a document preview fetch against an index server and can rewrite the returned HTML.
 * GetPreview validates its input into urlFormatterMap, with subclasses adding nodes and a keyword
 * and choosing ServerName. It then calls fireQuery, which asks the subclass for the URL, fetches
 * text or bytes through Utils and reports failure in exceptionMsg, which drives GetPreview's retry
 * and server-switch loops. For SolrEngine bookmark clients, processPreview and setHeadTagValue
 * inject header fields, attachment links and icon links into the HTML. ServerName,
 * urlFormatterMap, doSearchAll, exceptionMsg and the fullRequest field live on the instance and
 * carry state between these steps. The markup steps read the field set through FullRequest, not
 * GetPreview's argument of the same name.
 */
using System;
using System.Text;
using com.pelvevel.biz.legacy;
using DM2WebLib;
using static com.pelvevel.biz.legacy.GlobalInitializer;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.search
{
    public abstract class ViewSourceServlet
    {
        /// <summary>
        /// Base address for getURL. An empty value makes validateAndParseInput look a server up,
        /// and GetPreview empties it to force a different one.
        /// </summary>
        private string serverName = string.Empty;
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        /// <summary>
        /// These log-level flags are fixed when the instance is built, so later log-level changes
        /// do not affect them.
        /// </summary>
        bool VERBOSE = (getLogger().GetLogLevel() >= 5);
        bool LOG_10 = (getLogger().GetLogLevel() >= 10);
        bool LOG_WCF_DIAGNOSTIC = (getLogger().GetLogLevel() >= 20);
        /// <summary>
        /// Upper bound on fetch attempts for one GetPreview call, counted across all servers tried.
        /// </summary>
        int retryCount = DM2WebLib.dmConf.getRetryCountForPreview();

        /*
         * Method is used to append file Header fields markup to the final
         * document which has XPath as the passed parameter in PreviewRequest DTO
         * 
         * Input: StringBuilder reference to which header fields markup is to be appended
         *        XPathDocument from the preview document response
         *        
         * Returned: real value indicating if any header fields are appended to the passed
         *           markup builder    
         */
        private Boolean appendHeaderFieldMarkup(StringBuilder markUpBuilder, XPathNavigator nav)
        {
            EvDebugDM2Wrapper logger = getLogger();

            Boolean headerFieldsFound = false;
            String completeXPath = string.Empty;
            // The PathMarkup template is a format string: {0} receives the field label and {1} the
            // node value.
            String pathMarkupKey = PreviewFields.PathMarkup.ToString();
            String pathMarkup = Convert.ToString(fullRequest[pathMarkupKey]);
            String markup = string.Empty;
            // Each configured header field is looked up under /response; e.g. entry "from" reads
            // /response/from and takes its label from the request key HEADER_FIELD_FROM.
            foreach (String xPath in ConstantStrings.HEADER_FIELDS)
            {
                completeXPath = "/response/" + xPath;
                XPathNavigator navigator = nav.SelectSingleNode(completeXPath);
                if (IsLOG_WCF_DIAGNOSTIC)
                {
                    logger.DebugLvl("ViewSourceServlet::appendHeaderFieldMarkup()", 20, "Node value at path [{0}] is [{1}]", completeXPath, navigator != null ? navigator.Value : string.Empty);
                }
                // Missing or blank nodes add nothing; a single non-blank field makes the method
                // return true.
                if (navigator != null && !string.IsNullOrWhiteSpace(navigator.Value))
                {
                    headerFieldsFound = true;
                    // Label and value are both HTML-encoded before they enter the template, so
                    // angle brackets in them show as text.
                    markup = string.Format(pathMarkup, HttpUtility.HtmlEncode(fullRequest["HEADER_FIELD_" + xPath.ToUpper()]), HttpUtility.HtmlEncode(navigator.Value));
                    if (IsLOG_WCF_DIAGNOSTIC)
                    {
                        logger.DebugLvl("ViewSourceServlet::appendHeaderFieldMarkup()", 20, "Header field markup built as: [{0}]", markup);
                    }
                    markUpBuilder.Append(markup);
                }
            }

            return headerFieldsFound;
        }

        /*
         * Method used to iterate over attachments in the preview XPathDocument and append
         * attachments list header and entries with backlink functionality
         *
         * Input: StringBuilder reference where the attachment header is to be appended
         *        XPathDocument from the preview document response
         *
         * Returned: A real value indicating if any attachments are found in the preview document
         */
        private Boolean appendAttMarkup(StringBuilder markUpBuilder, XPathNavigator nav)
        {
            String MY_NAME = "ViewSourceServlet:appendAttMarkup";
            EvDebugDM2Wrapper logger = getLogger();
            // Only attachment children of /response/attachments are visited; a missing or
            // childless node yields false with nothing appended.
            XPathNavigator attachmentsNav = nav.SelectSingleNode("/response/attachments");
            XPathNodeIterator attsIterator = attachmentsNav != null && attachmentsNav.HasChildren ? attachmentsNav.Select("attachment") : null;
            Boolean attAppended = false;
            if (attsIterator != null)
            {
                // This while is to iterate over all attachment nodes
                while (attsIterator.MoveNext())
                {
                    XPathNavigator attNav = attsIterator.Current;
                    XPathNavigator nameNav = attNav.SelectSingleNode("name");
                    String name = nameNav != null ? nameNav.Value : null;
                    XPathNavigator idNav = attNav.SelectSingleNode("id");
                    String id = idNav != null ? idNav.Value : null;
                    logger.DebugLvl(MY_NAME, 5, "Found Attachment with name: [{0}] and id:[{1}]", name, id);
                    // Entries without a non-blank name and id are logged and skipped.
                    if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(id))
                    {
                        // The opening list markup, and the path link when its template holds {0},
                        // is written once before the first valid entry. The caller appends the
                        // closing markup only when true comes back.
                        if (!attAppended)
                        {
                            markUpBuilder.Append(fullRequest[PreviewFields.AttachmentHeaderStartMarkup.ToString()]);
                            String attPathMarkup = Convert.ToString(fullRequest[PreviewFields.AttachmentPathMarkup.ToString()]);
                            String attPathContent = string.Empty;
                            if (attPathMarkup != null && attPathMarkup.IndexOf("{0}") > -1)
                            {
                                String pathUrl = Convert.ToString(fullRequest[PreviewFields.AttachmentPathURL.ToString()]);
                                // The path URL is URL-encoded for its slot in the template.
                                attPathContent = string.Format(attPathMarkup, HttpUtility.UrlEncode(pathUrl));
                                markUpBuilder.Append(attPathContent);
                            }
                        }
                        attAppended = true;
                        appendAttEntryMarkup(markUpBuilder, id, name);
                    }
                }
            }
            return attAppended;
        }

        /*
         * Method which builds the attachment entry markup. Before appending attachment entry to the 
         * passed markup builder, this methosd ensures the attachment name is HTML encoded.
         *
         * Input: StringBuilder reference where the attachment entry is to be appended
         *        id of the attachment
         *        name of the attachment
         */
        private void appendAttEntryMarkup(StringBuilder markUpBuilder, String id, String name)
        {
            String MY_NAME = "ViewSourceServlet:appendAttEntryMarkup";
            EvDebugDM2Wrapper logger = getLogger();
            // Template slots: {0} document id, {1} URL-encoded attachment id, {2} HTML-encoded
            // name, {3} parent id or empty, {4} cloud id when positive or else empty; e.g. cloud 0
            // leaves {4} empty.
            String attEntryMarkupString = string.Format(Convert.ToString(fullRequest[PreviewFields.AttachmentEntryMarkup.ToString()]),
                                                        fullRequest.documentId, HttpUtility.UrlEncode(id), HttpUtility.HtmlEncode(name),
                                                        fullRequest.parentID == null ? string.Empty : fullRequest.parentID,
                                                        fullRequest.CloudId > 0 ? fullRequest.CloudId.ToString() : string.Empty);
            if (IsLOG_WCF_DIAGNOSTIC)
            {
                logger.DebugLvl(MY_NAME, 20, "Built markup for Attachment: [{0}]", attEntryMarkupString);
            }
            markUpBuilder.Append(attEntryMarkupString);
        }

        /*
         * Method used to builds the preview document header including 
         * head tag markup + Header field content
         *  
         * Returned: A string containing the complete preview document header
         */
        private String buildHeader()
        {
            String MY_NAME = "ViewSourceServlet:buildHeader";
            EvDebugDM2Wrapper logger = getLogger();
            StringBuilder builder = new StringBuilder();


            // The head-tag markup comes first, then the header field content, both from the
            // request map; processPreview puts this prefix before the field and attachment markup.
            String headerFieldContent = Convert.ToString(fullRequest[PreviewFields.HeaderFieldContent.ToString()]);

            builder.Append(fullRequest[PreviewFields.HeadTagMarkup.ToString()]);
            builder.Append(headerFieldContent);


            String completeHeaderString = builder.ToString();
            if (IsLOG_WCF_DIAGNOSTIC)
            {
                logger.DebugLvl(MY_NAME, 20, "Built markup for header: [{0}]", completeHeaderString);
            }
            return builder.ToString();
        }

        /*
         * Method used to process provided preview string and modify it based on the queried document
         * 
         * Input: Preview String to be processed
         *          
         * Returned: Processed Preview string where the markup with file header fields found at various XPath
         *           locations are included and any attachments metadata associated with the document
         *           is appended to the header 
         */
        private String processPreview(String previewStr)
        {
            EvDebugDM2Wrapper logger = getLogger();
            try
            {
                // Null or empty input returns empty without any parsing.
                if(string.IsNullOrEmpty(previewStr))
                {
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 1, "No preview available to process further.");
                    return string.Empty;
                }
                if (IsLOG_WCF_DIAGNOSTIC)
                {
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 20, "Received preview string for processing (printing only 200 chars for convenience): [{0}]",
                        previewStr.Length <= 200 ? previewStr : previewStr.Substring(0, 200)
                    );
                }
                else if (IsVerbose)
                {
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 5, "Preview length: [{0}]", previewStr.Length);
                }
                // This exact not-found message passes through untouched. Any other text must parse
                // as XML, or the catch returns it unchanged.
                if (!"Document for which preview is requested could not be found".Equals(previewStr))
                {
                    XmlDocument xmldoc = new XmlDocument();
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 3, "Parsing XML string by Runtime started");
                    xmldoc.LoadXml(previewStr);
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 3, "XML Document prepared for processing.");
                    XPathNavigator nav = xmldoc.CreateNavigator();
                    XPathNavigator docContentNav = nav.SelectSingleNode("/response/body");
                    StringBuilder markupBuilder = new StringBuilder();
                    Boolean attachmentsFound = false;

                    // When the XML has /response/body, its text value replaces previewStr, so the
                    // header goes into that content; otherwise the raw XML string receives it.
                    if (docContentNav != null)
                    {
                        previewStr = docContentNav.Value;
                    }

                    // The insertion point is just past the opening body tag's bracket; e.g.
                    // "<html><body id=x>Hi" finds <body at 6 and > at 16, so the text goes in at
                    // 17. With no body tag, or no bracket after it, the text goes in at 0.
                    int bodyStart = previewStr.IndexOf("<body");
                    if (bodyStart > -1)
                    {
                        bodyStart = previewStr.IndexOf(">", bodyStart);
                    }
                    logger.DebugLvl("ViewSourceServlet::processPreview()", 5, "Start index for body tag content: [{0}]", bodyStart);

                    Boolean markupAdded = appendHeaderFieldMarkup(markupBuilder, nav);

                    // The assignment inside the condition records whether attachments were
                    // written, and the end markup closes the attachment list only then.
                    if (attachmentsFound = appendAttMarkup(markupBuilder, nav))
                    {
                        markupBuilder.Append(fullRequest[PreviewFields.AttachmentEndMarkup.ToString()]);
                    }

                    // Nothing is inserted unless a header field or an attachment was found. The
                    // insert is buildHeader's prefix, then the collected markup, then
                    // HeaderEndMarkup.
                    if (markupAdded || attachmentsFound)
                    {
                        String completeToBeAddedHeader = buildHeader() + markupBuilder.ToString() + fullRequest[PreviewFields.HeaderEndMarkup.ToString()]?.ToString();
                        if (LOG_WCF_DIAGNOSTIC)
                        {
                            logger.DebugLvl("ViewSourceServlet::processPreview()", 20, "Full attachment header content: [{0}]", completeToBeAddedHeader);
                        }
                        previewStr = previewStr.Insert(bodyStart > -1 ? bodyStart + 1 : 0, completeToBeAddedHeader);
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure returns the input unchanged; a failure after body extraction
                // returns the extracted text without the header.
                logger.DebugLvl("ViewSourceServlet::processPreview()", 1,
                    "This may be a genuine XML Parsing error. OR this may be result of HTML returned by preview from SOLR which can be ignored.");
                logger.logException("ViewSourceServlet::processPreview()", ex);
            }
            return previewStr;
        }

        /// <summary>
        /// Puts the request's IconImageLinks markup into the document head, creating a head element
        /// when no exact &lt;head&gt; tag exists. Empty input, or a request without that entry,
        /// comes back unchanged.
        /// </summary>
        private String setHeadTagValue(String previewStr)
        {
            EvDebugDM2Wrapper logger = getLogger();
            try
            {
                if(!string.IsNullOrEmpty(previewStr) && fullRequest != null)
                {
                    if(fullRequest.hasParamInMap(PreviewFields.IconImageLinks.ToString()))
                    {
                        String iconHref = Convert.ToString(fullRequest[PreviewFields.IconImageLinks.ToString()]);
                        logger.DebugLvl("ViewSourceServlet::setHeadTagValue()", 3, "Started processing");
                        logger.DebugLvl("ViewSourceServlet::setHeadTagValue()", 10, "ICON_IMG_LINKS:[{0}]",iconHref);

                        // The html tag's closing bracket is located so that a created head lands
                        // right after it.
                        int htmlStart = previewStr.IndexOf("<html");
                        if (htmlStart > -1)
                        {
                            htmlStart = previewStr.IndexOf(">", htmlStart);
                        }
                        // Only the exact text <head> matches; e.g. "<html><head lang=en>" has
                        // none, so a new head element is inserted after <html>, at index 6.
                        int firstHeadTag = previewStr.IndexOf("<head>");
                        if(firstHeadTag > -1)
                        {
                            previewStr = previewStr.Insert(firstHeadTag + "<head>".Length, iconHref);
                        }
                        else
                        {
                            StringBuilder builder = new StringBuilder("<head>");
                            builder.Append(iconHref);
                            builder.Append("</head>");
                            previewStr = previewStr.Insert(htmlStart > -1 ? htmlStart + 1 : 0, builder.ToString());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.DebugLvl("ViewSourceServlet::setHeadTagValue()", 1, "Error processing preview content");
                logger.logException("ViewSourceServlet::setHeadTagValue()", ex);
            }
            return previewStr;
        }

        /*
         * Method which is called by the Class responsible for servicing GetPreview API
         * Method processes the provided input, constructs the preview URL based on the
         * provided parameters, fires the actual query against that URL, processes the response
         * to add backlink markup to the actual response preview document and then returns the 
         * same to the caller class
         */
        public Object GetPreview(String docId, String engineName, int cloudId, String keyword, int pageSize, String charset, String attachmentId, int returnType, PreviewRequest fullRequest = null)
        {
            String MY_NAME = "ViewSourceServlet:GetPreview";
            String previewString = string.Empty;
            Byte[] thumbnailData = null;
            // The result type follows this flag: a thumbnail request returns a byte array, which
            // may be null, and any other request returns a string, which is empty on failure.
            Boolean thumbNailReq = fullRequest != null ? fullRequest.isThumbNailReq : false;
            try
            {

                EvDebugDM2Wrapper logger = getLogger();
                logger.DebugLvl(MY_NAME, 4, string.Format("Input params --> docId [{0}], engineName [{1}],cloudId [{6}], keyword [{2}], pagesize [{3}], charset [{4}], attachementId [{5}], returnValue [{7}], thumnailReq [{8}]"
                                                               , docId, engineName, keyword, pageSize, charset, attachmentId, cloudId, returnType, thumbNailReq));
                // One attempt counter is shared by the same-server and new-server loops, so
                // retryCount caps the total.
                int iterationCount = 0;
                Boolean doRetryForTimeout = dmConf.doIncrIndexForPreview();
                Boolean fetchDone = false;
                do
                {
                    // Use the engine name configured for preview, if any.
                    String enfFrmRegistry = dmConf.GetEngineNameForPreview();
                    // A configured engine name overrides the caller's engine and cloud on every
                    // pass, including passes after a server switch.
                    if(!string.IsNullOrEmpty(enfFrmRegistry))
                    {
                        logger.DebugLvl(MY_NAME, 5, " Using registry engineName [{0}], and resetting input engine Name [{1}] or cloudId[{2}]",enfFrmRegistry, engineName, cloudId);
                        engineName = enfFrmRegistry;
                        this.ServerName = string.Empty;
                        cloudId = 0;
                    }

                    // If engine name is empty means search all is desired
                    if (string.IsNullOrEmpty(engineName) && cloudId <= 0)
                    {
                        // Only set here, never cleared by this method; SolrEngine.populateNodes
                        // then lists every index server node.
                        doSearchAll = true;
                    }
                    // A validation failure ends both loops at once, and the empty result is
                    // returned.
                    if (!validateAndParseInput(docId, engineName, cloudId, keyword, pageSize, charset, attachmentId, returnType))
                    {
                        logger.DebugLvl(MY_NAME, 1, " Validation failed for the provided input.. ");
                        break;
                    }
                    do
                    {
                        if (thumbNailReq)
                        {
                            thumbnailData = (Byte[])fireQuery(fullRequest);
                        }
                        else
                        {
                            previewString = (String)fireQuery(fullRequest);
                        }
                        // Success ends the fetch. Otherwise the counter grows, and with retryCount
                        // 3 the third failed attempt also ends it and returns whatever was
                        // fetched. exceptionMsg is written by fireQuery through Utils.
                        if (string.IsNullOrEmpty(exceptionMsg) || retryCount <= ++iterationCount)
                        {
                            fetchDone = true;
                            break;
                        }
                        // With timeout retries enabled, only a timeout message retries on the same
                        // server, and any other error leaves the inner loop to try a new server.
                        // With them disabled, every error retries the same URL.
                        if (doRetryForTimeout)
                        {
                            if(!exceptionMsg.StartsWith(System.Net.WebExceptionStatus.Timeout.ToString()))
                            {
                                break;
                            }
                        }
                        logger.DebugLvl(MY_NAME, 3, "Retrying response fetch. Current count is [{0}]", iterationCount);
                    } while (true);
                    if (fetchDone)
                    {
                        break;
                    }
                    // Clearing the server, engine, cloud and map makes the next validation choose
                    // a server afresh, through pickEngineName's rotation unless an engine name is
                    // configured. The map must be emptied because its Add calls throw on repeated
                    // keys.
                    logger.DebugLvl(MY_NAME, 3, "Retrying with new CI server. Current count is [{0}]", iterationCount);
                    this.ServerName = string.Empty;
                    engineName = string.Empty;
                    cloudId = 0;
                    this.urlFormatterMap.Clear();
                } while (true);
            }
            catch (Exception e)
            {
                getLogger().logException(MY_NAME, e);
            }
            if (!thumbNailReq)
            {
                return previewString;
            }
            return thumbnailData;
        }

        /*
         * Method is responsible to construct the ACtual preview query URL against SOLR then fires the Query
         * and returns the preview response from SOLR
         */
        private Object fireQuery(PreviewRequest fullRequest)
        {
            String MY_NAME = "ViewSourceServlet:fireQuery";
            String previewString = string.Empty;
            Byte[] thumbnailData = null;
            Boolean thumbNailReq = fullRequest != null ? fullRequest.isThumbNailReq : false;
            try
            {
                // The subclass builds the URL from ServerName and urlFormatterMap. An empty url
                // fetches nothing and leaves exceptionMsg as it was.
                PreviewURL URL = getURL(fullRequest);
                if (string.IsNullOrEmpty(URL.url))
                {
                    getLogger().DebugLvl(MY_NAME, 1, " URL is empty. Could not get the preview ");
                }
                else
                {
                    getLogger().DebugLvl(MY_NAME, 1, " URL : [{0}]", URL.url);
                    // Cleared before each fetch, so GetPreview judges only this attempt's error.
                    exceptionMsg = string.Empty;

                    Boolean fullImageReq = fullRequest != null && fullRequest.isFullImageReq ? true : false;
                    String contentType = string.Empty;
                    // Plain thumbnails are fetched as bytes. Full-image requests fetch text that
                    // Utils.getBinaryStream turns into bytes using the document id and file name,
                    // and those bytes are returned only when thumbNailReq is also set.
                    if (thumbNailReq && !fullImageReq)
                    {
                        thumbnailData = Utils.GetResponseAsBytes(URL, ref exceptionMsg);
                    }
                    else
                    {
                        previewString = Utils.GetResponseString(URL, ref exceptionMsg, ref contentType);
                        if(fullImageReq)
                        {
                            thumbnailData = Utils.getBinaryStream(previewString, fullRequest != null ? fullRequest.documentId : string.Empty, fullRequest != null ? Convert.ToString(fullRequest[PreviewFields.FileName.ToString()]) : string.Empty);
                        }
                    }
                    // Markup rewriting applies only to SolrEngine instances serving the bookmark
                    // web client without xml output. Header and attachment injection also needs a
                    // text/xml content type, and it runs before the icon links go into the head,
                    // so setHeadTagValue sees its output.
                    if (this is SolrEngine && fullRequest != null)
                    {
                        if (Equals(fullRequest[ConstantStrings.PreviewClientType], PreviewClient.WebClientBookmark.ToString()))
                        {
                            if (!string.IsNullOrEmpty(contentType) && contentType.ToLower().IndexOf("text/xml") > -1)
                            {
                                if(!thumbNailReq && fullRequest.PreviewResponseType != (int)ReturnType.xml)
                                {
                                    previewString = processPreview(previewString);
                                }
                            }
                            if (!thumbNailReq && fullRequest.PreviewResponseType != (int)ReturnType.xml)
                            {
                                previewString = setHeadTagValue(previewString);
                            }
                        }
                    }
                    if (string.IsNullOrWhiteSpace(previewString))
                    {
                        getLogger().DebugLvl(MY_NAME, 2, " Returning empty Preview for URL [{0}] ", URL.url);
                    }
                    else if (VERBOSE)
                    {
                        if (!thumbNailReq)
                        {
                            getLogger().DebugLvl(MY_NAME, 5, "Preview - length: [{0}]", previewString.Length);
                        }
                        else
                        {
                            getLogger().DebugLvl(MY_NAME, 5, "Thumbnail - length: [{0}]", thumbnailData != null ? thumbnailData.Length.ToString() : "Undetermined");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                getLogger().logException(MY_NAME, e);
            }
            if (!thumbNailReq)
            {
                return previewString;
            }
            return thumbnailData;
        }

        /// <summary>
        /// getURL writes member names verbatim as query parameter names, so renaming one changes
        /// the URL.
        /// </summary>
        protected enum Parameters
        {
            docid,    //0
            juniper,  //1
            charset,  //2
            pagesize,  //3
            nodes,     //4
            returntype,    //5
            attachment,     //6
            fullhtml,     //7
            replaceimg    //8
        }

        /// <summary>
        /// Only xml (1) is passed on, as returntype=xml; the same value turns off markup rewriting
        /// in fireQuery.
        /// </summary>
        private enum ReturnType
        {
            None = 0,
            xml = 1
        }
        /// <summary>
        /// Holds one value per URL parameter. Add throws on a repeated key, which
        /// validateAndParseInput catches and reports as failed validation; GetPreview clears the
        /// map only when switching servers.
        /// </summary>
        protected Dictionary<Parameters, String> urlFormatterMap = new Dictionary<Parameters, String>();

        /// <summary>
        /// Error text from the last fetch, empty on success; GetPreview tests it and checks for the
        /// Timeout status name at its start.
        /// </summary>
        public String exceptionMsg = string.Empty;
        /* 
         * Method is used to validate input provided and built the URL against which
         * the preview query is to be fired. This method also stores the input parameters
         * for later use
         */
        private Boolean validateAndParseInput(String docId, String engineName, int cloudId, String keyword, int pageSize, String charset, String attachmentId, int returnType)
        {
            Boolean returnValue = false;
            String MY_NAME = "ViewSourceServlet:validateAndParseInput";
            try
            {
                // An empty document id fails before anything is stored.
                if (string.IsNullOrEmpty(docId))
                {
                    getLogger().DebugLvl(MY_NAME, 1, " DocumentId passed is empty cannot proceed further.. ");
                    return returnValue;
                }

                urlFormatterMap.Add(Parameters.docid, docId);

                // Populate the server name from the engine name or cloud id, else pick an engine
                if (string.IsNullOrEmpty(ServerName) && !populateServerName(engineName, cloudId) && !pickEngineName(ref engineName))
                {
                    // Reached only when every source failed. An existing ServerName short-circuits
                    // the chain; otherwise populateServerName runs, then the subclass's
                    // pickEngineName, which may rewrite engineName for populateNodes below.
                    getLogger().DebugLvl(MY_NAME, 2, " Server Name cannot be populated . Input server Name : [{0}] and cloudId : [{1}]", engineName, cloudId);
                    return returnValue;
                }
                // Zero or negative page sizes are left out of the URL.
                if (pageSize > 0)
                {
                    urlFormatterMap.Add(Parameters.pagesize, Convert.ToString(pageSize));
                }
                populateNodes(engineName, cloudId);
                populateKeyword(keyword);
                populateCharSet(charset);
                populateAttachmentId(attachmentId);
                // Only defined positive values pass, so 1 adds returntype=xml, while 0 or unknown
                // numbers add nothing.
                if (returnType > 0 && Enum.IsDefined(typeof(ReturnType), returnType))
                {
                    urlFormatterMap.Add(Parameters.returntype, ((ReturnType)Enum.Parse(typeof(ReturnType), returnType.ToString())).ToString());
                }
                // Reads the fullRequest field, so replaceimg is added only when FullRequest was
                // set; the flag is written as lowercase true or false.
                if (fullRequest != null && fullRequest.HasReplaceImageParam)
                {
                    urlFormatterMap.Add(Parameters.replaceimg, fullRequest.IsImageToBeReplaced.ToString().ToLower());
                }
                returnValue = true;
            }
            catch (Exception e)
            {
                getLogger().logException(MY_NAME, e);
            }
            return returnValue;
        }

        /*
         * Method used to populate the attachment id if given to be rendered
         */
        private void populateAttachmentId(String attachmentId)
        {
            // Empty attachment ids and charsets add no parameter.
            if (!string.IsNullOrEmpty(attachmentId))
            {
                urlFormatterMap.Add(Parameters.attachment, attachmentId);
            }
        }

        /*
         * Method used to populate character set if given to be rendered
         */
        private void populateCharSet(String charset)
        {
            if (!string.IsNullOrEmpty(charset))
            {
                urlFormatterMap.Add(Parameters.charset, charset);
            }
        }


        /// <summary>
        /// Subclass hooks that validateAndParseInput calls after the server is settled, nodes first
        /// and then keyword; each adds its own map entries.
        /// </summary>
        protected abstract void populateKeyword(String keyword);
        protected abstract void populateNodes(String engineName, int cloudId);

        /// <summary>
        /// fireQuery calls this once the map is complete; an empty url in the result means no fetch
        /// is made.
        /// </summary>
        protected abstract PreviewURL getURL(PreviewRequest previewReq);

        /// <summary>
        /// Called only when no ServerName could be derived; returning true lets validation continue
        /// with whatever ServerName the subclass set.
        /// </summary>
        protected abstract bool pickEngineName(ref string engineName);

        /// <summary>
        /// Sets the field read by validation and the markup steps; GetPreview's own fullRequest
        /// argument does not update it.
        /// </summary>
        public PreviewRequest FullRequest
        {
            get { return fullRequest; }
            set { fullRequest = value; }
        }

        protected const int LOG_IDX_DEBUG = 5;
        /// <summary>
        /// Set by GetPreview when neither engine name nor cloud is given; SolrEngine reads it to
        /// list every node.
        /// </summary>
        protected Boolean doSearchAll;
        protected PreviewRequest fullRequest;

        /*
         * Method is used to populate the ServerName from the CI server matching
         * the provided engine name or cloud id
         */
        private Boolean populateServerName(String engineName, int cloudId)
        {
            String MY_NAME = "ViewSourceServlet:populateServerName";
            Boolean returnValue = false;
            SearchProviderSubType searchProviderSubType = default(SearchProviderSubType);
            try
            {
                // With no engine name, a positive cloud id that is not an Exchange index server
                // cloud is required; otherwise false lets pickEngineName take over.
                if (string.IsNullOrEmpty(engineName))
                {
                    if (cloudId <= 0 || DM2WebDB.dmFastServer.IsExchangeIndexServerCloud(cloudId, out searchProviderSubType))
                    {
                        getLogger().DebugLvl(MY_NAME, LOG_IDX_DEBUG, " EngineName and cloudId is not provided");
                        return false;
                    }
                }
                DataTable entTbl = (new DM2WebDB.dmFastServer()).GetFastServers(true, true, false, string.Empty);

                if (entTbl != null && entTbl.Rows != null && entTbl.Rows.Count > 0)
                {
                    // Rows need a non-empty HostName plus a matching engine name, or else a
                    // matching cloud id, and the first such row's HostName becomes ServerName;
                    // e.g. engineName ci'01 gives EngineName = 'ci''01'.
                    String condition = string.Format(" {0} IS NOT NULL  AND {0} <> '' ", DM2WebDB.dmFastServer.Columns_GetFastServers.HostName.ToString());
                    if (!string.IsNullOrEmpty(engineName))
                    {
                        condition = String.Format("{0} AND {1} = '{2}'", condition, DM2WebDB.dmFastServer.Columns_GetFastServers.EngineName.ToString(), engineName.Replace("'", "''"));
                    }
                    else if (cloudId > 0)
                    {
                        condition = String.Format("{0} AND {1} = {2}", condition, DM2WebDB.dmFastServer.Columns_GetFastServers.CloudID.ToString(), cloudId);
                    }

                    DataRow[] entRows = entTbl.Select(condition);

                    if (entRows == null || entRows.Count() == 0)
                    {
                        getLogger().DebugLvl(MY_NAME, LOG_IDX_DEBUG, " No matching rows are returned for the engineName [{0}]", engineName);
                    }
                    else
                    {
                        this.ServerName = entRows.ElementAt(0).Field<string>(DM2WebDB.dmFastServer.Columns_GetFastServers.HostName.ToString());
                        returnValue = true;
                    }
                }
                else
                {
                    getLogger().DebugLvl(MY_NAME, LOG_IDX_DEBUG, " CIServer list empty");
                }
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false, so validation tries pickEngineName
                // next.
                getLogger().logException(MY_NAME, e);
                returnValue = false;
            }
            return returnValue;
        }
    }
}
