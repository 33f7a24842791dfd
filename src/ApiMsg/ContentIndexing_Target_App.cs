/*
 * Enum of two named values, UNKNOWN as 0 and ANY as 1.
 */
namespace ApiMsg
{
    public enum ContentIndexing_Target_App
    {
        UNKNOWN = 0,
        ANY = 1
    }
}
