namespace ApiMsg
{
    /// <summary>
    /// Audit request with operation and user ids, old and new XML strings and a structured
    /// container.
    /// </summary>
    public class SetAuditRequest
    {
        public int operationId, userId;
        public string oldXml, newXml;
        public AppMsg.AuditEvMessageContainerListXML auditXml;
    }
}
