/*
 * Exchange one-pass backup options: mailboxes, and items to delete from mailboxes.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class ExchangeOnePassBkpOption
    {
        public List<IdaMsg.UserMailBoxInfo> mailBoxes;
        public List<IdaMsg.ItemToDeleteFromMbx> listOfItemsToDeleteFromMbx;
    }
}
