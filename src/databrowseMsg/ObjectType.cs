namespace databrowseMsg
{
    public enum ObjectType
    {
    }
}
