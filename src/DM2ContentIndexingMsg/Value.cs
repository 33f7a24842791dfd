using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class Value
    {
        public bool isMoniker;
        public bool isRange;
        public ValueType valtype;
        public List<string> values;
    }
}
