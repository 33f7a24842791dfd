namespace AppMsg
{
    public enum UIFields
    {
        DELETION_SEED
    }
}
