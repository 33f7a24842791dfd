/*
 * An XmlMsg naming a cloud by id with its role infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class RoleOperation : XmlMsg
    {
        public int cloudId;
        public List<RoleBasedInfo> roles;
    }
}
