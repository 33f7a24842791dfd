namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// E-mail XML download manager used when original attachments are kept during content indexing;
    /// the download flow is the same as EmailXMLDownloadManager's.
    /// </summary>
    public class IMAPEmailXMLDownloadManager : EmailXMLDownloadManager
    {
    }
}
