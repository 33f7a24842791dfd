/*
 * Two fixed lists of facet field names: the facets that only files carry and the facets that only
 * e-mails carry.
 */
using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Facet fields that only files or only e-mails carry.
        /// </summary>
        public static class IProfileFields
        {
            /// <summary>
            /// Seven file names; List.Contains compares them case-sensitively, so a lookup must
            /// match this exact case.
            /// </summary>
            public static readonly List<string> FileSystemOnlyFacets = new List<string>
            {
                "FILE_NAME", "FILE_FOLDER", "FILE_NAME_STRING", "FILE_FOLDER_PATH", "FILE_ACCESSEDTIME", "FILE_CREATEDTIME", "FILE_CHANGE_TIME"
            };

            /// <summary>
            /// Fourteen e-mail names; the two lists share no entry, so a facet is in at most one of
            /// them.
            /// </summary>
            public static readonly List<string> EmailOnlyFacets = new List<string>
            {
                "EMAIL_FROM", "EMAIL_TO", "EMAIL_CC", "EMAIL_BCC", "EMAIL_SUBJECT", "EMAIL_RECIPIENTLIST", "EMAIL_SMTPFROM", "EMAIL_SMTPTO",
                "EMAIL_SMTPCC", "EMAIL_SMTPBCC", "EMAIL_FROM_STRING", "EMAIL_SMTPFROM_STRING", "EMAIL_RECEIVED_TIME", "EMAIL_ATTACHMENTNAME"
            };
        }
    }
}
