/*
 * Message header carrying an unsigned locale id and an unsigned user id.
 */
namespace EVGuiMsg
{
    public class Header
    {
        public uint localeId, userId;
    }
}
