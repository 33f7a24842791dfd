/*
 * Wraps one FileFilters object, which stays null until assigned.
 */
namespace IdaMsg
{
    public class ContentIndexingPolicyFilters
    {
        public FileFilters fileFilters;
    }
}
