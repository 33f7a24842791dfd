/*
 * Browse contract with one web-service call and one query for client contents.
 */
namespace com.pelvevel.biz.browse {
    using DM2ContentIndexingDataContract;

    public interface IBrowse {

        WebServiceResp doWebService();

        CVBrowseClientResp getBrowseClientsContents(BrowseClientRequest bClientReq);
    }
}
