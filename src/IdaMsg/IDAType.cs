/*
 * Type codes on distinct bits 1, 2, 4 and 8; without [Flags], a combined value prints as a number.
 */
namespace IdaMsg
{
    public enum IDAType
    {
        IDA_TYPE_WINDOWS = 1,
        IDA_TYPE_UNIX = 2,
        IDA_TYPE_LINUX = 4,
        IDA_TYPE_FILESYSTEM = 8
    }
}
