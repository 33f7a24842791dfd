/*
 * Request pairing an integer mode with one definition entity, which stays null until assigned.
 */
namespace IdaMsg
{
    public class CMDefinitionReq
    {
        public int mode;
        public CMDefinitionEntity cmDef;
    }
}
