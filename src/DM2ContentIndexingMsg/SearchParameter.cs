/*
 * Holds an int ID and name with a list of possible Value entries and a default Value.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchParameter
    {
        public int ID;
        public string name;
        public List<Value> possibleValues;
        public Value defaultValue;
    }
}
