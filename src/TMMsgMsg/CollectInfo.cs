namespace TMMsgMsg
{
    public enum CollectInfo
    {
    }
}
