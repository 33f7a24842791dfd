namespace AppMsg
{
    /// <summary>
    /// Request with processing instructions and the subclient properties.
    /// </summary>
    public class CreateSubClientRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public SubClientInfo subClientProperties;
    }
}
