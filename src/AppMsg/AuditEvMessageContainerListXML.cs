using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper whose guiParam list holds the audit message containers.
    /// </summary>
    public class AuditEvMessageContainerListXML
    {
        public List<AuditEvMessageContainerXML> guiParam;
    }
}
