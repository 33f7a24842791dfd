/*
 * An XmlMsg holding a list of registry key infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class KeyInfoList : XmlMsg
    {
        public List<RegistryKeyInfo> keyList;
    }
}
