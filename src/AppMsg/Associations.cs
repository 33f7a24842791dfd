namespace AppMsg
{
    public class Associations
    {
    }
}
