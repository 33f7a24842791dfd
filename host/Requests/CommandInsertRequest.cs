namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of Commands.UpdateOrAddCommand: the command and whether it is added or modified.</summary>
    public class CommandInsertRequest
    {
        public DM2ContentIndexingMsg.DM2CmdInsertReq command;
        public CommonMsg.OperationType operation;
    }
}
