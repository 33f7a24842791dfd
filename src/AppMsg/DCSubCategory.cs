namespace AppMsg
{
    public class DCSubCategory
    {
    }
}
