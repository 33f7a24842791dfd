namespace AppMsg
{
    public class GenericResponse
    {
    }
}
