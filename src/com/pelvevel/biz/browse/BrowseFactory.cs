using DM2WebLib;

namespace com.pelvevel.biz.browse
{
    // Chooses the browse class of a request by its app type, with the app-type families the code tests (archived file and mail first, as BrowseImpl.whichAppType).
    public class BrowseFactory
    {
        public static IBrowse GetInstance(DM2ContentIndexingDataContract.WebServiceReq browseReq)
        {
            int appType = browseReq.header != null ? browseReq.header.appTypeId : 0;
            if (Utilities.isArchivedFileType(appType))
                return new FileBrowseImpl(browseReq);
            if (Utilities.isArchivedMailType(appType))
                return new MailBrowseImpl(browseReq);
            if (Utilities.isLotusNotesTypeIDA(appType))
                return new LNBrowseImpl(browseReq);
            if (Utilities.isEmailTypeIDA(appType))
                return new ExchBrowseImpl(browseReq);
            if (Utilities.isWBAAppType(appType))
                return new WBABrowseImpl(browseReq);
            if (Utilities.isFileSystemTypeIDA(appType))
                return new FSBrowseImpl(browseReq);
            return new BrowseImpl(browseReq);
        }
    }
}
