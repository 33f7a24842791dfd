/*
 * Groups one filter with the boolean operator that joins it to other groups.
 */
namespace DM2ContentIndexingDataContract
{
    public class CVSearchGroup
    {
        public CVSearchFilter filter;
        public IRBooleanOperator interGroupOP;
    }
}
