/*
 * One command made of its type, the target item and archive file info.
 */
namespace IndexingMsg
{
    public class IdxCommand
    {
        public IdxCmdType cmdType;
        public IdxItem item;
        public IdxAfileInfo afileInfo;
    }
}
