using System.Collections.Generic;

namespace CVGuiMsg
{
    public class InsertPowerRstSearchPathReq
    {
        public long searchId;
        public List<PowerRstSearchItem> paths;
    }
}
