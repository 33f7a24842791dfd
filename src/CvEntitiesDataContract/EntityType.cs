namespace CvEntitiesDataContract
{
    public enum EntityType
    {
    }
}
