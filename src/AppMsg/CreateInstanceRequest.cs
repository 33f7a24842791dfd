namespace AppMsg
{
    /// <summary>
    /// XmlMsg subclass with processing instructions and the instance properties.
    /// </summary>
    public class CreateInstanceRequest : XmlMsg
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public InstanceInformation instanceProperties;
    }
}
