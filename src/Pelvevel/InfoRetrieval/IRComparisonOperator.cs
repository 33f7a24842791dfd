/*
 * How a facet bin's values are compared; an unset field reads Indeterminate.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum IRComparisonOperator
    {
        Indeterminate = 0,
        Equals = 1,
        GreaterThan = 2,
        GreaterThanOrEquals = 3,
        LessThan = 4,
        LessThanOrEquals = 5
    }
}
