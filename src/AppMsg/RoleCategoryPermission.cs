/*
 * Lists generic entities held as category permissions.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class RoleCategoryPermission
    {
        public List<CvEntitiesMsg.GenericEntity> categoriesPermissionList;
    }
}
