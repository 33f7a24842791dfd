using System.Collections.Generic;

namespace TMMsgMsg
{
    public class ExchangeOnePassBkpOption
    {
        public List<UserMailBoxInfo> mailBoxes;
        public List<ItemToDeleteFromMbx> listOfItemsToDeleteFromMbx;
    }
}
