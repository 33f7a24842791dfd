namespace CVGuiDataContract
{
    public enum RestoreAppType
    {
    }
}
