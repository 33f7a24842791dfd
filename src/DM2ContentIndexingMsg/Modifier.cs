using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class Modifier
    {
        public string field;
        public string valDataType;
        public string value;
    }
}
