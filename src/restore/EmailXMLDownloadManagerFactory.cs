using System;
using DM2WebDB;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Chooses the plain or attachment-preserving download classes from one stored global
    /// parameter.
    /// </summary>
    public class EmailXMLDownloadManagerFactory
    {
        
        /// <summary>
        /// checks if the original attachment feature is enabled or not
        /// </summary>
        /// <returns>returns a boolean based on the check</returns>
        public static bool isOriginalAttachmentFeatureEnabled()
        {
            // The parameter is read afresh on every call, so a changed setting applies to the next
            // instance created.
            object featureValue = new dmGlobalParam().GetGlobalParam("GenerateOriginalAttachmentDuringCI");
            // A missing value gives an empty string, so the feature is off unless the stored text
            // is "true" in any letter case.
            string featureStringValue = Convert.ToString(featureValue) ?? string.Empty;
            return string.Equals("true", featureStringValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns an instance of IMAPEmailXMLDownloadManager if enableOriginalAttachment(get from the database table) is true, otherwise returns an instance of EmailXMLDownloadManager.
        /// </summary>
        public static EmailXMLDownloadManager getInstance()
        {
            if (isOriginalAttachmentFeatureEnabled())
            {
                return new IMAPEmailXMLDownloadManager();
            }

            return new EmailXMLDownloadManager();
        }

        /// <summary>
        /// Returns an instance of IMAPEmailXMLDownload if enableOriginalAttachment(get from the database table) is true, otherwise returns an instance of EmailXMLDownload.
        /// </summary>
        public static EmailXMLDownload getDownloadInstance(string userGUID)
        {
            if (isOriginalAttachmentFeatureEnabled())
            {
                return new IMAPEmailXMLDownload(userGUID);
            }

            return new EmailXMLDownload(userGUID);
        }
    }
}
