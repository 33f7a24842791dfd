using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// One audit message: its id, type, entities and an ordered argument list.
    /// </summary>
    public class AuditEvMessageContainerXML
    {
        public int nMessageID;
        public int msgType;
        public EvMessageEntitiesXML msgEntities;
        public List<AuditArgumentInfoXML> ai;
    }
}
