/*
 * Gathers the fixed strings used to build HTML previews: icon links, error texts, and the markup
 * fragments and style for a header table of from, to, cc and subject fields with attachment links.
 * The static constructor copies the markup fragments and header labels into CUSTOM_PREVIEW_FIELDS,
 * keyed by the name of the matching PreviewFields enum member, so callers can look each one up by
 * that name.
 */
using System.Collections.Generic;

using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public class ConstantStrings
    {
        public const string ICON_IMG_LINKS = "<link rel='icon' href='images/pelvevel/oem/1/images/commcell.ico' type='image/x-icon'/>"
                                            + "<link rel='shortcut icon' href='images/pelvevel/oem/1/images/commcell.ico' type='image/x-icon'/>";
        /// <summary>
        /// Enum names are not compile-time constants, so these are static readonly rather than
        /// const; each holds the member's name as text.
        /// </summary>
        public static readonly string PreviewClientType = PreviewFields.ClientType.ToString();
        public static readonly string PreviewSiteMode = PreviewFields.SiteMode.ToString();
        
        public const string OriginalAttachment = "OriginalAttachment";
        public const string CIPreviewOnly = "CIPreviewOnly";
         
        public const string DOCID_NOT_FOUND = "can not get document id";
        public const string ReturnDocNotFoundErr = "Document for which preview is requested could not be found";

        public static readonly Dictionary<string, string> CUSTOM_PREVIEW_FIELDS = new Dictionary<string, string>();
        public static readonly string[] HEADER_FIELDS = { "from", "to", "cc", "subject" };

        public const string HEADER_MARKUP_START = "<table class='HeaderTableContent' width='100%' border='0' cellspacing='0' cellpadding='0' class='dlBg'>";

        /// <summary>
        /// ATT_MARKUP_START, ATTS_HEADER_TEMPLATE, one ATT_TEMPLATE per attachment and
        /// ATTS_MARKUP_END together form one table row; the header template leaves its second cell
        /// open for the links and the end fragment closes that cell and the row.
        /// </summary>
        public const string ATT_MARKUP_START = "<tr>";

        public const string ATTS_HEADER_TEMPLATE = "<td width=\"90\" class=\"lableHead\">{0}:</td><td>";
        public const string ATTS_LABEL = "Attachments";

        /// <summary>
        /// Placeholders are not in URL order: {0} is the document id, {1} the attachment id, {3}
        /// the parent id, {4} the cloud id and {2} the link text, so string.Format needs at least
        /// five arguments or it throws FormatException.
        /// </summary>
        public const string ATT_TEMPLATE = "<a href=\"previewService?docId={0}&attId={1}&parentId={3}&cloudId={4}\" target=\"_self\">{2}</a>&nbsp;&nbsp;&nbsp;&nbsp;";

        public const string ATTS_MARKUP_END = "</td></tr>";

        /// <summary>
        /// Example: formatting with "Subject" and "Hello" gives a row whose bold label cell reads
        /// "Subject:" and whose value cell reads "Hello".
        /// </summary>
        public const string HEADER_FIELD_TEMPLATE = "<tr><td width=\"90\" class=\"lableHead\">{0}:</td><td>{1}</td></tr>";

        public const string HEADER_MARKUP_END = "</table>";

        public const string ATTS_STYLE_MARKUP = "<style type='text/css'>\r\n" +
                                                ".HeaderTableContent \r\n" +
                                                "{\r\n" +
                                                "    margin:0px; font-size: 13px; font-family: Arial, Verdana, Geneva, Helvetica, sans-serif; color:#000; background-color:transparent; border-bottom: 1px dotted #D0D0D0;\r\n" +
                                                "}\r\n" +
                                                ".HeaderTableContent td \r\n" +
                                                "{\r\n" +
                                                "    padding:3px; line-height:14px; height:14px; padding-left:0px; font-size: 13px; font-family: Arial, Verdana, Geneva, Helvetica, sans-serif; color:#000; background-color:transparent;\r\n" +
                                                "}\r\n" +
                                                ".lableHead \r\n" +
                                                "{ \r\n" +
                                                "    font-weight:bold;\r\n" +
                                                "}\r\n" +
                                                "</style>";

        /// <summary>
        /// These labels are mutable statics, not constants; the static constructor copies their
        /// current values into the dictionary, so later assignments to these fields leave the
        /// dictionary entries unchanged.
        /// </summary>
        public static string HEADER_FIELD_FROM = "From";
        public static string HEADER_FIELD_TO = "To";
        public static string HEADER_FIELD_CC = "Cc";
        public static string HEADER_FIELD_SUBJECT = "Subject";

        /// <summary>
        /// Runs after all static field initializers, so every value it copies is already set.
        /// Dictionary.Add throws on a repeated key, so if two PreviewFields names matched, type
        /// initialization would fail with TypeInitializationException.
        /// </summary>
        static ConstantStrings()
        {
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.EMAIL_HEADER_MARKUP_START.ToString(), HEADER_MARKUP_START);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATT_MARKUP_START.ToString(), ATT_MARKUP_START);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATTS_HEADER_TEMPLATE.ToString(), ATTS_HEADER_TEMPLATE);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATTS_LABEL.ToString(), ATTS_LABEL);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATT_TEMPLATE.ToString(), ATT_TEMPLATE);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATTS_MARKUP_END.ToString(), ATTS_MARKUP_END);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_FIELD_TEMPLATE.ToString(), HEADER_FIELD_TEMPLATE);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_FIELD_FROM.ToString(), HEADER_FIELD_FROM);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_FIELD_TO.ToString(), HEADER_FIELD_TO);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_FIELD_CC.ToString(), HEADER_FIELD_CC);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_FIELD_SUBJECT.ToString(), HEADER_FIELD_SUBJECT);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.HEADER_MARKUP_END.ToString(), HEADER_MARKUP_END);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ATTS_STYLE_MARKUP.ToString(), ATTS_STYLE_MARKUP);
            CUSTOM_PREVIEW_FIELDS.Add(PreviewFields.ICON_IMG_LINKS.ToString(), ICON_IMG_LINKS);            
        }
    }
}
