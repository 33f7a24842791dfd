// Stand-in for the native action-log file library: its layout constants give the sizes of the two
// fixed metadata blocks ahead of the index log. Their real sizes are not known here; the stand-in
// files carry no such blocks, so both are 0 and the reader starts at the first length-prefixed record.
namespace XmlManagedMsg
{
    public static class ALFileParser
    {
        public const int AL_OFFSET_LOG_INDEX = 0;
        public const int AL_OFFSET_LOG_STATUS_INDEX = 0;
    }
}
