namespace CVGuiDataContract
{
    public enum Mode
    {
    }
}
