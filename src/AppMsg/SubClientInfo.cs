/*
 * Groups a subclient's entity, its common properties and its content list, plus a
 * ListOperationType field named for that content.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SubClientInfo
    {
        public CvEntitiesMsg.SubClientEntity subClientEntity;
        public SubClientCommonProp commonProperties;
        public ListOperationType contentOperationType;
        public List<SubClientContents> content;
    }
}
