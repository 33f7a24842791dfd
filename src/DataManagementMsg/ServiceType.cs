namespace DataManagementMsg
{
    public enum ServiceType
    {
        FILESYSTEM = 1
    }
}
