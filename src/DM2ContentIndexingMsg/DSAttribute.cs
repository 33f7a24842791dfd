namespace DM2ContentIndexingMsg
{
    public enum DSAttribute
    {
        MarkedForDeletion
    }
}
