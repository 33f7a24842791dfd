/*
 * Message type enum whose only member, standard, is 0.
 */
namespace AppMsg
{
    public enum EvMessageMsgTypeXML
    {
        standard
    }
}
