using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMap
    {
        public string name;
        public string value;
        public List<string> values;
    }
}
