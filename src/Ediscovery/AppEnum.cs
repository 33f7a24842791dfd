/*
 * Holds the mapping service types; ExchangeOnline is the only one, 0.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class AppEnum
    {
        public enum MappingServiceType
        {
            ExchangeOnline
        }
    }
}
