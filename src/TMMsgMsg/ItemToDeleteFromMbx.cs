namespace TMMsgMsg
{
    public class ItemToDeleteFromMbx
    {

    }
}
