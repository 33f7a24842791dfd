/*
 * Container types; the review set container is the only member, 0.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum Container_Type
    {
        Review_Set_Container
    }
}
