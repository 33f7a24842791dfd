namespace databrowseMsg
{
    public enum ObjectType
    {
        eFolder = 1,
        eMessage = 2
    }
}
