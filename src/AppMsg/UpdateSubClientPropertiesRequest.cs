/*
 * Pairs an Associations value with the subclient properties to apply to it.
 */
namespace AppMsg
{
    public class UpdateSubClientPropertiesRequest
    {
        public Associations association;
        public SubClientInfo subClientProperties;
    }
}
