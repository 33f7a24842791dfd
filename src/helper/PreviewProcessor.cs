using System;
using DM2WebLib;
using System.IO;
using System.Xml;
using System.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using DM2WebLib.CustomGen;
using System.Threading;

namespace com.pelvevel.biz.helper
{
    public class PreviewProcessor
    {
        string StageFolderName;
        static EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        static List<String> imgExtensions = new List<String>() { ".jpg", ".png", ".jpeg", ".gif", ".tiff", ".psd", ".cdr", ".xcf" };

        public string PreviewFolder { get; set; }
        XmlDocument previewXMLDoc;

        XPathNavigator rootNode;

        List<DM2WebLib.CustomGen.AttachmentDetails> attachments;

        bool isXmlValid;

        string htmlBody;

        string previewString;

        string fileName;

        string fileToReadFromZip;

        public bool IsXmlValid
        {
            get { return isXmlValid; }
        }

        public string PreviewHtml
        {
            get { return htmlBody; }
        }

        public string PreviewXml
        {
            get { return previewString; }
        }

        public string PreviewFileName
        {
            get { return fileName; }
        }

        /*this flag will indicate if the extracted content has been modified with pre processing done. e.g replacing images
         * If true, then the extracted xml content has to be written to disk, if necessary. If false, no further action required*/
        bool isModifiedByProcessing;

        public PreviewProcessor(string previewPath, string fileToRead)
        {
            StageFolderName = Guid.NewGuid().ToString();
            string methodName = "PreviewProcessor";

            if (String.IsNullOrEmpty(previewPath))
            {
                logger.DebugLvl(methodName, 1, "Supplied preview path is empty");
                throw new Exception("Preview path supplied is empty");
            }
            // verify that the requested file to read is accessible within supplied preview path. If not, break. 
            if (!String.IsNullOrEmpty(fileToRead) && !IsPathInsideFolder(previewPath, Path.Combine(previewPath, fileToRead)))
            {
                string msg = string.Format("Preview for the file is not accessible: {0}", fileToRead);
                logger.DebugLvl(methodName, 1, msg);
                throw new Exception(msg);
            }
            // Initialize must run before ParsePreview, which logs and reads using fileName and
            // PreviewFolder.
            fileToReadFromZip = fileToRead;
            Initialize(previewPath);
            // The attachment list is created before parsing so
            // captureAttachmentsForImageReplacement can always add to it.
            attachments = new List<DM2WebLib.CustomGen.AttachmentDetails>();
            ParsePreview(previewPath);
        }

        /// <summary>
        /// resolves the preview folder and file name from the supplied preview path
        /// </summary>
        /// <param name="previewPath"></param>
        private void Initialize(string previewPath)
        {
            string methodName = "PreviewProcessor:Initialize";
            CVFileInfo fileInfo = CVFile.GetFileInfo(previewPath, true, false);
            if (fileInfo != null)
            {
                PreviewFolder = fileInfo.Directory;
                fileName = fileInfo.FileName;
            }
            else
            {
                string msg = string.Format("Unable to interpret input path: {0}", previewPath);
                logger.DebugLvl(methodName, 1, msg);
                throw new Exception(msg);
            }
        }

        string newFileName;
        /// <summary>
        /// sets of pre-processing/post processing operations that needs to be done prior to sending the preview response back to caller(web/dcapi)
        /// this can be inline image replacements, preview highlight 
        /// </summary>
        /// <param name="previewInputs"></param>
        /// <returns></returns>
        public string processPreview(PreviewRequest previewInputs)
        {
            string methodName = "PreviewProcessor:processPreview";

            // With redaction on, the keys to redact are sent in place of the search keyword;
            // IsRedactionEnabled is read before the null checks below.
            string keyword = previewInputs.IsRedactionEnabled ? previewInputs?.KeysToReact : previewInputs?.Keyword;

            bool isImageToBeReplaced = previewInputs?.IsImageToBeReplaced ?? false;
            // A lone "*" matches everything, so it never triggers highlighting.
            bool postHighlighting = previewInputs != null && previewInputs.EnableHighlighting && !String.IsNullOrEmpty(keyword)
                                        && (!keyword.Equals("*"));
            bool redactionEnabled = previewInputs != null && previewInputs.IsRedactionEnabled;

            string fileToHighlight = string.Empty;

            string previewFolderWhileWriting = PreviewFolder;

            bool bDeleteStageDir = false;
            // The preview is written to disk only when highlighting is needed or debug level 10 is
            // on; the highlight service reads the content from a file path, not from memory.
            if ((isImageToBeReplaced && processAttachmentsForImageReplacement() && isModifiedByProcessing) || postHighlighting) //logger.IsLOG_10 is put here for stress testing and not to save preview to a file prior to highlighting
            {
                if (logger.IsLOG_10 || postHighlighting)
                {
                    try
                    {
                        // Default temporary name is the zip entry or file name plus ".tmp"; a
                        // document id, when present, replaces it.
                        newFileName = fileToReadFromZip + ".tmp";
                        bool isMAInBasefolder = !string.IsNullOrEmpty(previewInputs.documentId) && PreviewFolder.EndsWith(previewInputs.documentId);
                        bool bNeedStaging = PreviewFolder.StartsWith("\\\\");
                        if (!string.IsNullOrEmpty(previewInputs.documentId))
                        {
                            newFileName = previewInputs.documentId + ".tmp"; //documentId is inserted volId:jobId:objectId and is unique;
                        }
                        else if (bNeedStaging || !isMAInBasefolder)
                        {
                            previewFolderWhileWriting = Path.Combine(PreviewFolder, StageFolderName);
                            bDeleteStageDir = true;
                            if (!CVDirectory.Exists(previewFolderWhileWriting))
                            {
                                CVDirectory.CreateDirectory(previewFolderWhileWriting);
                            }
                        }

                        logger.DebugLvl(methodName, 4, "Evaluated file name for dumping post processed data: [{0}]", newFileName);

                        string targetFile = Path.Combine(previewFolderWhileWriting, newFileName);
                        // Guards against a document id or file name that resolves outside the
                        // folder being written to.
                        if (!IsPathInsideFolder(previewFolderWhileWriting, targetFile))
                        {
                            throw new Exception(string.Format("File name [{0}] resolves outside of preview folder", newFileName));
                        }
                        fileToHighlight = targetFile;
                        // An existing temporary file is reused rather than rewritten.
                        if (CVFile.Exists(fileToHighlight))
                        {
                            logger.DebugLvl(methodName, 2, "Dump preview to disk skipped as file already exists: [{0}]", fileToHighlight);
                        }
                        else
                        {
                            CVFile.WriteAllText(fileToHighlight, previewString);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.DebugLvl(methodName, 1, "Unable to dump final response at path [{0}] as exception occurred: [{1}]. {2}", fileToHighlight, ex.Message, postHighlighting ? "Skipped highlighting content." : string.Empty);
                        postHighlighting = false;
                    }
                }

                try
                {
                    if (postHighlighting)
                    {
                        HighlightContent(keyword, fileToHighlight, previewInputs.IsRedactionEnabled);
                    }
                }
                finally
                {
                    if (CVFile.Exists(fileToHighlight) && dmConf.isDeleteFile())
                    {
                        try
                        {
                            CVFile.Delete(fileToHighlight);
                        }
                        catch
                        {
                            //ignore the failure on deleting as next time when we delete the directory it will go atleast
                        }
                    }

                    if (bDeleteStageDir && dmConf.isDeleteFile())
                    {
                        CVDirectory.TryDelete(previewFolderWhileWriting);
                    }
                }
            }
            return previewString;
        }

        private static bool IsPathInsideFolder(string folder, string path)
        {
            // A trailing separator is appended so a sibling folder sharing the same prefix, such
            // as "abc2" beside "abc", is not taken as inside.
            string baseFull = Path.GetFullPath(folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the highlighted preview content based on the supplied keyword to highlight by invoking the FastIndexing ContentPreviewService
        /// </summary>
        /// <param name="keyword">Keyword to highlight</param>
        /// <param name="filePath">path of the file to highlight the content for.</param>
        /// <param name="enableRedaction">flag to check if redaction is enabled</param>
        /// <returns>The highlighted preview file content or null otherwise</returns>
        private void HighlightContent(string keyword, string filePath, bool enableRedaction)
        {
            var previewURL = dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.PreviewHighlight);
            var keywordValues = new System.Collections.Generic.Dictionary<string, object>();

            keywordValues.Add("filename", filePath);
            keywordValues.Add("keywords", keyword);
            keywordValues.Add("enableRedaction", enableRedaction.ToString());

            logger.DebugLvl("PreviewProcessor:HighlightContent", Constants.DEBUGLEVEL.DBGLEV_10, string.Format("Calling highlight with Redaction[{0}]", enableRedaction));
            // The timeout is set on a static shared form helper, so it applies to every caller of
            // that helper.
            RestUtil.MultiPartForm.RequestTimeout = dmConf.getCIPreviewTimeoutInMS();
            string highlightedPreview = String.Empty;
            int statusCode = RestUtil.MultiPartForm.MultipartFormDataPost(previewURL, "", keywordValues, ref highlightedPreview);

            if (System.Net.HttpStatusCode.OK == (System.Net.HttpStatusCode)statusCode && !String.IsNullOrWhiteSpace(highlightedPreview))
            {
                previewString = highlightedPreview;
            }
            else
            {
                logger.DebugLvl("PreviewProcessor:HighlightContent", Constants.DEBUGLEVEL.DBGLEV_1, string.Format("Highlighting handler for keyword [{0}] and file [{1}] returned http error {2}", keyword, filePath, statusCode));
            }
        }


        /// <summary>
        /// create inline images by replacing the content instance of images and embedding the images in the html content body section itself. Takes time but gives better results 
        /// </summary>
        /// <returns></returns>
        private bool processAttachmentsForImageReplacement()
        {
            bool returnStatus = false;
            string methodName = "PreviewProcessor:processAttachmentsForImageReplacement";
            //post processing if enabled and required.
            if (isXmlValid)
            {
                //get attachment info.
                if (captureAttachmentsForImageReplacement())
                {
                    // Logs the non-hidden count although only hidden attachments are processed
                    // below.
                    logger.DebugLvl(methodName, 3, "Number of non hidden attachments: [{0}]", attachments != null? attachments.Count(x => !x.hiddenAttachment) : 0);
                    //get number of hidden attachment content
                    foreach (DM2WebLib.CustomGen.AttachmentDetails attachment in attachments)
                    {
                        //for each image related attachment, try to replace the cid links that are still present with their inline image.
                        returnStatus |= replaceImage(attachment);
                    }
                }

                //post processing iteration is complete for attachment only replacement. 
                //reflect that in the xml body and return back that http request was successfully processed if required
                if (returnStatus && isModifiedByProcessing)
                {
                    returnStatus = SetCDataNodeValue(rootNode, "/response/body", htmlBody);

                    using (StringWriter sw = new StringWriter())
                    {
                        using (XmlWriter xw = XmlWriter.Create(sw))
                        {
                            previewXMLDoc.WriteTo(xw);
                            xw.Flush();
                            previewString = sw.GetStringBuilder().ToString();
                        }
                    }
                }
            }

            return returnStatus;
        }

        private string GetAttachmentContent(string attName)
        {
            string fullFilePath = Path.Combine(PreviewFolder, attName);

            //Try to read the attachment preview from the same zip file/folder that the actual item preview is present if the corresponding 
            //attachment file doesnt exist in preview folder and the item preview is kept in outlook rather.
            if (!CVFile.Exists(fullFilePath) && SearchUtils.IsCompressedPreview(fileName))
            {
                logger.DebugLvl("PreviewProcessor::GetAttachmentContent", Constants.DEBUGLEVEL.DBGLEV_1, 
                    "Attachment file {0} doesnt exists. Try reading from zip file", fullFilePath, fileName);
                fullFilePath = Path.Combine(PreviewFolder, fileName);
            }
            return ReadPreview(fullFilePath, attName);
        }

        private bool IsImageAttachment(string attName)
        {
            //attempting to fetch image content alone for inline image display (for supported extensions)
            bool isImageAttachment = false;
            try
            {
                // Names starting with "image" (case-sensitive) or "ATT" (case-insensitive), or
                // with a listed image extension, count as images; a name with invalid path
                // characters can throw and is treated as not an image.
                isImageAttachment = attName.StartsWith("image") || attName.StartsWith("ATT", StringComparison.InvariantCultureIgnoreCase) || imgExtensions.Contains(Path.GetExtension(attName).ToLower());
            }
            catch (Exception e)
            {
                logger.DebugLvl("PreviewProcessor::IsImageAttachment", Constants.DEBUGLEVEL.DBGLEV_1, 
                    "Exception in determing if attachment {0} is image {1}", attName, e.Message);
            }
            return isImageAttachment;
        }

        /// <summary>
        /// Inlines one hidden image attachment by copying the src value from its stored html file
        /// over every "cid:&lt;contentId&gt;" reference in the body.
        /// </summary>
        private bool replaceImage(DM2WebLib.CustomGen.AttachmentDetails attachment)
        {
            string methodName = "PreviewProcessor:replaceImage";

            int nTotalHiddenAttachments = 0;
            int nTotalImageAttachments = 0;
            int nTotalSuccessfulAttachments = 0;

            if (attachment.hiddenAttachment)
            {
                nTotalHiddenAttachments++;
                if (attachment.attName != null && IsImageAttachment(attachment.attName))
                {
                    nTotalImageAttachments++;
                    //check if it has a content id (required for replacement)

                    if (htmlBody == null || String.IsNullOrEmpty(attachment.contentId))
                    {
                        logger.DebugLvl(methodName, 4, "Either attachment content id is empty or main content body is empty. Skipped routine for attachment with id [{0}]",
                        attachment.attId);
                    }
                    else
                    {
                        //mark attachment as image replace attigmepted.
                        attachment.imageReplaceStatus = false;

                        logger.DebugLvl(methodName, 10, "Found image attachment which is hidden. Attempting to replace it as inline image. Attachment contentid: [{0}]");

                        //determine attachment location - individual attachments are stored in different files
                        //and now we have saved the attachment.json as attid.html to avoid any mime type conflicts with other attachments
                        string filename = String.Format("{0}.html", attachment.attId);
                        var filePath = Path.Combine(PreviewFolder, filename);

                        string attachmentBodyInJson = GetAttachmentContent(filename);

                        string htmlImage = null;
                        try
                        {
                            logger.DebugLvl(methodName, 10, "Length of physical image attachment content: [{0}]", attachmentBodyInJson.Length);

                            //getting the body within "" after "src"
                            int fromLoc = attachmentBodyInJson.IndexOf("src=");
                            int toLoc = 0;
                            if (fromLoc > 0)
                            {
                                fromLoc += "src=".Length;
                                string startingquotecharacter = attachmentBodyInJson.Substring(fromLoc, 1);
                                fromLoc++;
                                toLoc = attachmentBodyInJson.IndexOf(startingquotecharacter, fromLoc);

                                if (toLoc > fromLoc)
                                {
                                    htmlImage = attachmentBodyInJson.Substring(fromLoc, toLoc - fromLoc);

                                    //now replace the cid as the inline image anywhere in the content
                                    string cIdInfo = String.Format("cid:{0}", attachment.contentId);
                                    htmlBody = htmlBody.Replace(cIdInfo, htmlImage);
                                    attachment.imageReplaceStatus = true;
                                    nTotalSuccessfulAttachments++;
                                    isModifiedByProcessing = true;

                                    logger.DebugLvl(methodName, 10, "Image with content id {0} successfully replaced with actual image. Length of image: {1} characters",
                                                                    attachment.contentId, htmlImage.Length);

                                }
                                else
                                {
                                    logger.DebugLvl(methodName, 1, "Location of string to be replaced could not be determined for image with attachment id [{0}]", attachment.attId);
                                }
                            }
                            else
                            {
                                logger.DebugLvl(methodName, 1, "Unable to find image tag with src attribute in order to replace it for attachment id [{0}]", attachment.attId);
                            }

                        }
                        catch (Exception ex)
                        {
                            logger.logException(methodName, ex);
                        }
                    }
                }
                else
                {
                    logger.DebugLvl(methodName, 4, "Skipped replace image processing for hidden attachment whose name [{0}] does not start with image.", attachment.attName);
                }

            }
            // A null status means no attempt was made, which counts as true; an attempt that
            // failed stays false.
            return attachment.imageReplaceStatus ?? true;
        }

        /// <summary>
        /// get all attachment information and save them for later processing on image replacement
        /// </summary>
        private bool captureAttachmentsForImageReplacement()
        {
            bool returnStatus = false;

            XPathNavigator attachmentNode = rootNode.SelectSingleNode("/response/attachments");

            // Attachments are only iterated when the attachments node exists and has children;
            // otherwise the method still succeeds with nothing captured.
            XPathNodeIterator attachmentsNode = attachmentNode != null && attachmentNode.HasChildren ? attachmentNode.Select("attachment") : null;

            try
            {
                if (attachmentsNode != null)
                {
                    while (attachmentsNode.MoveNext())
                    {
                        XPathNavigator attachmentNav = attachmentsNode.Current;
                        DM2WebLib.CustomGen.AttachmentDetails ad = new DM2WebLib.CustomGen.AttachmentDetails();
                        ad.attName = GetNodeValue(attachmentNav, "name");
                        ad.attId = GetNodeValue(attachmentNav, "id");
                        string isHidden = GetNodeValue(attachmentNav, "attachment_hidden");
                        // Only a case-insensitive "True" marks an attachment as hidden; a missing
                        // or other value means not hidden.
                        ad.hiddenAttachment = bool.TrueString.Equals(isHidden, StringComparison.OrdinalIgnoreCase);
                        ad.contentId = GetNodeValue(attachmentNav, "attach_content_id");
                        attachments.Add(ad);
                    }
                }
                returnStatus = true;
            }
            catch (Exception ex)
            {
                logger.logException("ViewSourceServlet::captureAttachmentsForImageReplacement()", ex);
            }

            return returnStatus;
        }

        public static string GetNodeValue(XPathNavigator xmlNode, string propertyName)
        {
            //*[xpath framework is a smartass when it comes to handling null child nodes. If there is no node exists for the input xpath, the handler
            //itself will return a null value instead of an invalid value which never exists]*
            var node = xmlNode.SelectSingleNode(propertyName);
            return (node != null) ? node.Value : null;
        }

        /// <summary>
        /// Replaces the value of the first child under the xpath, expected to be the CDATA section
        /// of the body; returns false if the node has no children.
        /// </summary>
        public static bool SetCDataNodeValue(XPathNavigator xmlNode, string xpath, string newValue)
        {
            string methodName = "PreviewProcessor:SetCDataNodeValue";

            var bodyNode = xmlNode.SelectSingleNode(xpath);
            if (bodyNode != null && bodyNode.HasChildren && bodyNode.MoveToFirstChild())
            {
                bodyNode.SetValue(newValue);
                return true;
            }
            else
            {
                logger.DebugLvl(methodName, 3, "Unable to find CData node under xpath [{0}]. Content taken from file: [{1}] at path [{2}]");
            }
            return false;
        }

        /// <summary>
        /// Since advanced preview handling is enabled, we will retry the preview content read from file if we encounter a failure as earlier.
        /// For other case that is old preview handling, we will not have any retries to start with
        /// Determines whether preview retry can be attempted if preview the content read fails for few cases
        /// </summary>
        /// <returns> True if retry can be attempted, false otherwise</returns>
        protected bool RetryPreview
        {
            get
            {
                bool retryPreview = false;
                try
                {
                    // Expects a backslash-separated path with the base folder as the third-to-last
                    // segment, such as ...\GeneratedPreviews\x\y.
                    string[] parts = PreviewFolder.Split('\\');
                    // Check if the final destination point of preview is "GeneratedPreviews"
                    // i.e. This will tell whether preview will be generated or will it be read from cd preview share
                    // RetryPreview should only happen when preview generation
                    if (parts != null && parts.Length > 3 && String.Equals(parts[parts.Length - 3], SearchUtils.baseFolder, StringComparison.CurrentCultureIgnoreCase))
                    {
                        retryPreview = true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().DebugLvl("RetryPreview", Constants.DEBUGLEVEL.DBGLEV_2, "Exception in checking if previews can be retried [" + ex.ToString() + "]");
                }
                return retryPreview;
            }
        }

        private string ReadPreview(string previewPath, string fileToRead)
        {
            int counter = 0;
            bool previewParsed = false;
            string previewString = string.Empty;

            bool isPreviewPathInUNCFormat = global::pelvevel.utils.WebUtilities.CheckUncPath(previewPath);

            // default is non unc which is for base folder GeneratedPreviews
            // in worst case preview generation, time took to retry once was 2600 ms, so retrying 3 times
            int nPreviewFailureRetryCount = 3;

            // retry gap in milliseconds
            int nPreviewFailureRetryGap = 100;

            // read preview from cd generated preview, UNC path, retry for 20 times so that mp is known
            //       dot not care about MP change after 20 retries
            if (isPreviewPathInUNCFormat)
            {
                // retry for mp up to max of 20 times for issue of previews not visible
                nPreviewFailureRetryCount = 20;

                // default is 100ms, for unc path it is 500ms
                nPreviewFailureRetryGap = 500;
            }
            
            // get configured value from webconsole registry, if configured, for non-unc and unc path
            nPreviewFailureRetryCount = (int) dmConf.GetWebSearchServerRegistrySettingAsNumber(
                "nPreviewFailureRetryCount", nPreviewFailureRetryCount);

            // get configured value from webconsole registry, if configured, for non-unc and unc path
            nPreviewFailureRetryGap = (int) dmConf.GetWebSearchServerRegistrySettingAsNumber(
                "nPreviewFailureRetryGap", nPreviewFailureRetryGap);

            // The counter counts total attempts including the first, so a count of 3 gives at most
            // 3 reads, with sleeps only between failed ones.
            while (!previewParsed && counter++ < nPreviewFailureRetryCount)
            {
                try
                {
                    if (SearchUtils.IsCompressedPreview(previewPath))
                    {
                        logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_5, "PreviewPath is compressed zip file. Reading {0} from {1}",
                                fileToRead, previewPath);
                        previewString = SearchUtils.ReadFromZip(previewPath, ref fileToRead);
                        this.fileToReadFromZip = fileToRead;
                    }
                    else if (CVFile.Exists(previewPath))
                    {
                        logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_5, 
                                "PreviewPath is html file. Reading from {0}", previewPath);
                        previewString = CVFile.ReadAllText(previewPath);
                        this.fileToReadFromZip = Path.GetFileName(previewPath);
                    }
                    // An empty file counts as a failed read and is retried.
                    previewParsed = !string.IsNullOrEmpty(previewString);
                }
                catch (Exception ex)
                {
                    logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_1, 
                            "Failed to read preview from file {0} [{1}]", previewPath, ex.Message);
                }
                if (!previewParsed)
                {
                    if (!RetryPreview)
                    {
                        logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_2,
                            "NOT Retrying to read preview since base preview folder is not under GeneratedPreviews");
                        // Pushes the counter past the limit to end the loop after a single
                        // attempt.
                        counter = nPreviewFailureRetryCount + 1;
                    }
                    else
                    {
                        // all retries happen on preview base folder "GeneratedPreviews" based preview folder
                        //      hence try discover the location of the file under base folder "GeneratedPreviews"
                        SearchUtils.TryGetPreviewPath(PreviewFolder, fileToRead, out previewPath);
                        // PreviewFolder is not updated, but previewPath is updated to the new preview location file 
                        //      hence also call initialize for the main preview read only, so that fileName and PreviewFolder are not replaced by an attachment location
                        if (previewXMLDoc == null)
                        {
                            Initialize(previewPath);
                        }
                        logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_1, 
                                            "Retrying to read preview from path {0} since previous read failed", previewPath);
                        Thread.Sleep(nPreviewFailureRetryGap);
                    }
                }
            }

            if (!previewParsed)
            {
                logger.DebugLvl("PreviewProcessor::ReadPreview", Constants.DEBUGLEVEL.DBGLEV_1, 
                        "Failed to read preview from path {0} after all attempts", previewPath);
            }
            return previewString;
        }

        private bool ParsePreview(string previewPath)
        {
            string methodName = "PreviewProcessor:ParsePreview";
            XmlDocument xmlDocument = new XmlDocument();
            logger.DebugLvl(methodName, 3, "Parsing preview string. Content taken from file [{0}] at path [{1}]", fileName, PreviewFolder);

            try
            {
                previewString = ReadPreview(previewPath, fileToReadFromZip);

                // handle preview strings with no header
                if (!String.IsNullOrEmpty(previewString) && previewString.StartsWith("<?xml"))
                {
                    xmlDocument.LoadXml(previewString);
                    rootNode = xmlDocument.CreateNavigator();
                    isXmlValid = true;
                    previewXMLDoc = xmlDocument;

                    logger.DebugLvl(methodName, 3, "Able to parse preview XML document. File: [{0}] at Path [{1}]", fileName, PreviewFolder);

                    htmlBody = GetNodeValue(rootNode, "/response/body");
                }
                else
                {
                    logger.DebugLvl(methodName, Constants.DEBUGLEVEL.DBGLEV_10, 
                            "Parsing skipped as XML start tag not found. File: [{0}] at Path [{1}]", fileName, PreviewFolder);
                }
            }
            catch
            {
            }
            logger.DebugLvl(methodName, 3, "Preview {0} valid XML. File: [{1}] at Path [{2}]", isXmlValid ? "is" : "is not", fileName, PreviewFolder);
            return isXmlValid;
        }

    }
}
