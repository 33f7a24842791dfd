using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GAppSpecificResult
    {
        public GAppSpecificFlags appSpecificFlags;
        public GEMailResult eMail;
        public global::IdxMetadataMsg.TeamsData teamsItem;
        public GD365Result d365Item;
    }
}
