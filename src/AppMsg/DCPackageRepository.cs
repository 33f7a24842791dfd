namespace AppMsg
{
    public class DCPackageRepository
    {
    }
}
