using System;
using System.Collections.Generic;

namespace XmlManagedMsg
{
    public class JsonDecoder
    {
    }
}
