/*
 * Describes a virtual machine by name, GUID and an int instance type.
 */
namespace CvEntitiesMsg
{
    public class VMDetails
    {
        public string vmName;
        public string vmGuid;
        public int vmInstanceType;
    }
}
