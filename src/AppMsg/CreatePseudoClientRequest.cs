namespace AppMsg
{
    /// <summary>
    /// XmlMsg request with processing instructions, pseudo-client info and a generic entity.
    /// </summary>
    public class CreatePseudoClientRequest : XmlMsg
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public PseudoClientsInfo clientInfo;
        public CvEntitiesMsg.GenericEntity entity;
    }
}
