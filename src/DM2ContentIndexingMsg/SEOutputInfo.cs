using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEOutputInfo
    {
        public List<string> rows;
        public int rowsCnt;
    }
}
