/*
 * Holds ListOfString rows with an int count that nothing ties to rows.Count.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEOutputInfo
    {
        public List<ListOfString> rows;
        public int rowsCnt;
    }
}
