namespace DM2WebLib.CustomGen
{
    /// <summary>An attachment of a previewed mail.</summary>
    public class AttachmentDetails
    {
        public string attName;
        public string attId;
        public string contentId;
        public bool hiddenAttachment;
        /// <summary>null: no inline image replacement tried; false: tried; true: replaced.</summary>
        public bool? imageReplaceStatus;
    }
}
