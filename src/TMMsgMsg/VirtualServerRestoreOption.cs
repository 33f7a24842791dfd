/*
 * Virtual server restore options; holds only the block-level replication flag.
 */
namespace TMMsgMsg
{
    public class VirtualServerRestoreOption
    {
        public bool isBlockLevelReplication;
    }
}
