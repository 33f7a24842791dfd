/*
 * One discovery mode valued 0, so it is also the default.
 */
namespace IdaMsg
{
    public enum EmailDiscoverByType
    {
        DiscoverUserMailBox = 0
    }
}
