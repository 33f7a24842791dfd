/*
 * Pairs one command parameter with an error.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdValidateActionParamError
    {
        public Error error;
        public DM2CmdParameter parameter;
    }
}
