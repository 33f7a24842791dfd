/*
 * Wraps one string list named row, so SEOutputInfo can hold lists of rows.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ListOfString
    {
        public List<string> row;
    }
}
