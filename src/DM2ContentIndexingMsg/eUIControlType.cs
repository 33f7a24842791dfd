/*
 * Declares two values: TextBox 0 and DropDown 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum eUIControlType
    {
        TextBox,
        DropDown
    }
}
