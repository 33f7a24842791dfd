/*
 * Converts a content-indexing search response into a browse response, either as browse errors or
 * as one browse row per result item. ConvertSearchRespToBrowseResp picks the branch, and
 * convertItemsToBrowseData maps each item's location, backup placement, subclient and, for email
 * items, sender, recipients, subject and attachments. Exceptions are caught and logged, so callers
 * always get a response object back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using databrowseMsg;
using com.pelvevel.biz.legacy;
using DM2WebLib;
using IdxMetadataMsg;
using BrowseData = databrowseMsg.BrowseData;

namespace com.pelvevel.biz.common
{
    public class SearchResponseConverter
    {
        /// <summary>
        /// Never returns null: a null search response or a thrown exception still yields a response
        /// holding an empty browseResult. An error list, when it has entries, takes precedence and
        /// any result items are ignored.
        /// </summary>
        public static BrowseResponse ConvertSearchRespToBrowseResp(CVSearchResp searchresp)
        {
            var response = new BrowseResponse
            {
                browseResult = new BrowseResult()
            };

            const string func = "ConvertSearchRespToBrowseResp";

            try
            {
                if (null != searchresp)
                {
                    if (null != searchresp.errList && searchresp.errList.Count > 0)
                    {
                        // Each error maps by its code: a nonzero errorCode becomes ERROR and zero
                        // becomes WARNING, with the log message carried over.
                        response.messages = searchresp.errList.Cast<Error>().
                            Select(err => new BrowseError
                            {
                                errorCode = (err.errorCode != 0 ? BrowseErrorCode.ERROR : BrowseErrorCode.WARNING),
                                errorMessage = err.errLogMessage
                            }).ToList();
                    }
                    else if (null != searchresp.searchResult && null != searchresp.searchResult.resultItem
                        && searchresp.searchResult.resultItem.Count > 0)
                    {
                        // This runs only when resultItem has at least one entry, so the mapped
                        // list is not null here.
                        response.browseResult.dataResultSet = convertItemsToBrowseData(searchresp.searchResult.resultItem);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(func, 2, "Response doesn't have either search result or error list");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any fields set before the exception stay in the response that is returned below.
                GlobalInitializer.getLogger().logException(func, ex);
            }

            // Checking the level first avoids encoding the whole response when level-5 logging is
            // off.
            if (GlobalInitializer.getLogger().GetLogLevel() >= 5)
            {
                GlobalInitializer.getLogger().DebugLvl(func, 5,
                    "Browse response : [{0}]", utils.EncodeWrapper(response));
            }
            return response;
        }

        /// <summary>
        /// Fallback for the sender when smtpFrom is null. It guards only a null item; the caller
        /// has already checked that appSpecific and eMail are non-null.
        /// </summary>
        private static string GetFromFieldForEmail(GResultItem item)
        {
            if (null == item)
            {
                return string.Empty;
            }
            return item.appSpecific.eMail.from;
        }

        private static List<BrowseData> convertItemsToBrowseData(List<GResultItem> input)
        {
            if (null == input)
            {
                return null;
            }
            // An empty list gives a null first item, so empty input returns null, not an empty
            // list.
            GResultItem firstItem = input.FirstOrDefault();
            if (null == firstItem)
            {
                return null;
            }
            // For email items the path is the email's links value, or empty when appSpecific or
            // eMail is missing; other items use filePath. objectGuid takes turboGuid only when it
            // is non-blank and exactly 36 characters long, otherwise documentId. backupTime fills
            // both backupTime and referenceTime. Every row is flagged as a file. Each email field
            // falls back to empty when appSpecific or eMail is null, and AttachmentCount is 0 when
            // attachments is also null. Non-email items get no metadata.
            return input.Cast<GResultItem>().Select(item => new BrowseData
            {
                path = Utilities.isEmailTypeIDA(item.appType, item.dataType) ? (item.appSpecific?.eMail?.links ?? string.Empty) : item.filePath,
                modificationTime = item.modifiedTime,
                size = item.sizeKB,
                advancedData = new BrowseAdvancedData
                {
                    archiveFileId = (int)item.aFileId,
                    backupJobId = item.jobId,
                    offset = item.aFileOffset,
                    backupTime = item.backupTime,
                    referenceTime = item.backupTime,
                    objectGuid = (!string.IsNullOrWhiteSpace(item.turboGuid) && item.turboGuid.Length == 36 ? item.turboGuid : item.documentId),
                    subclient = new CvEntitiesMsg.SubClientEntity
                    {
                        applicationId = item.appId,
                        clientId = item.clientId,
                        clientName = item.clientName,
                        _type_ = CvEntitiesMsg.EntityType.SUBCLIENT
                    },
                    browseMetaData = (Utilities.isEmailTypeIDA(item.appType, item.dataType)) ? new IdxMetaData
                    {
                        exchData = new ExchangeData
                        {
                            FromRecipientInfo = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : (item.appSpecific.eMail.smtpFrom ?? GetFromFieldForEmail(item)),
                            ToRecipientInfo = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.smtpTo,
                            ToDisplayName = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.toHTML,
                            CCRecipientInfo = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.smtpCC,
                            BCCRecipientInfo = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.smtpBCC,
                            Subject = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.subject,
                            AttachmentList = (null == item.appSpecific || null == item.appSpecific.eMail) ? string.Empty : item.appSpecific.eMail.attachments,
                            AttachmentCount = (null == item.appSpecific || null == item.appSpecific.eMail || null == item.appSpecific.eMail.attachments) ? 0 : item.appSpecific.eMail.attachments.Length
                        }
                    } : null
                },
                flags = new BrowseItemFlags
                {
                    file = true
                }
            }).ToList();
        }
    }
}
