/*
 * Footer type with no members, so it carries no data.
 */
namespace IndexingMsg
{
    public class LogFooter
    {
    }
}
