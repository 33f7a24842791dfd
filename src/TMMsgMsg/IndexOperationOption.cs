namespace TMMsgMsg
{
    public class IndexOperationOption
    {

    }
}
