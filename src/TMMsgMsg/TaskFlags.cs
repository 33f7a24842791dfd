/*
 * Task flags: disabled, edge drive and EZ operation.
 */
namespace TMMsgMsg
{
    public class TaskFlags
    {
        public bool disabled, isEdgeDrive, isEZOperation;
    }
}
