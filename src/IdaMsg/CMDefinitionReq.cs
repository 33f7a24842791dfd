namespace IdaMsg
{
    public class CMDefinitionReq
    {
        public CMDefinitionOpType mode;
        public CMDefinitionEntity cmDef;
    }
}
