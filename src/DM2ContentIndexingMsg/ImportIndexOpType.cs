namespace DM2ContentIndexingMsg
{
    public enum ImportIndexOpType
    {

    }
}
