namespace AppMsg
{
    public class DCPackage
    {
    }
}
