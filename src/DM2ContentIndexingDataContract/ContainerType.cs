namespace DM2ContentIndexingDataContract
{
    // The container types a container's type (a DM2EntityType) is compared with.
    public static class ContainerType
    {
        public const DM2EntityType CT_CASE = 0;
    }
}
