namespace AppMsg
{
    public class SubClientCommonProp
    {
    }
}
