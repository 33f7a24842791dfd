/*
 * Names three search parameters, with ordinals Count 0, Offset 1 and Versions 2.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public enum CISearchParameters
    { Count, Offset, Versions}
}
