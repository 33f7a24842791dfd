namespace TMMsgMsg
{
    public class FileRstOption
    {

    }
}
