/*
 * Asks to add items for retrieval: the result items, their container, review set id, email
 * recipients and message, download URL, user GUID and an int type, plus an AddRetrieveItemsResp
 * that holds commcell info.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AddRetrieveItemsReq
    {
        public AddRetrieveItemsResp commCellInfoList;
        public Container container;
        public string downloadURL;
        public List<EmailItem> emailList;
        public string emailShareMessage;
        public GResultItems listOfItems;
        public string reviewSetId;
        public int type;
        public string userguid;
    }
}
