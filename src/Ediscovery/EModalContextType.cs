/*
 * A single modal context kind, Base, with value zero.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum EModalContextType
    {
        Base
    }
}
