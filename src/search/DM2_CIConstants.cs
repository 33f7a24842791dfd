/*
 * Inherits CI_STATE_SUCCESS_EDGE and the nested ContentIndexFields, adding no members.
 */
namespace com.pelvevel.biz.search
{
    public class DM2_CIConstants : ContentIndexConstants
    {
    }
}
