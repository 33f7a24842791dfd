namespace ApiMsg
{
    public enum ContentIndexing_Target_App
    {
    }
}
