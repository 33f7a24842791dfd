/*
 * An XmlMsg naming a cloud by id with its node infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class NodeOperation : XmlMsg
    {
        public int cloudId;
        public List<CloudNodeInfo> nodes;
    }
}
