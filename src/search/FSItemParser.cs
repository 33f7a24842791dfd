/*
 * The E_FSFlags values are distinct single bits from 1 to 128, so flags combine with | and are
 * tested with &.
 */
namespace com.pelvevel.biz.search
{
    public static class FSItemParser
    {
        public enum E_FSFlags
        {
            LinkedFileFlagMask = 2,
            SymLinkFlagMask = 4,
            DeletedFoundItemFlag = 128,
            MountedPointMask = 32,
            HiddenFileFlagMask = 16,
            PseudoFileFlagMask = 64,
            FileFlagMask = 1,
            HardLinkFlagMask = 8
        }
    }
}
