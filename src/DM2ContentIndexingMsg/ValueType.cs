/*
 * Pairs a ValueDataType with a list of Modifier entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ValueType
    {
        public List<Modifier> modifiers;
        public ValueDataType valTyp;
    }
}
