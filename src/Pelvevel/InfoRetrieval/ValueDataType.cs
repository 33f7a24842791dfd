namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Data type of search values and their modifiers; numbered as the message's value types it is cast from.
    /// </summary>
    public enum ValueDataType
    {
        NUMBER = 0,
        TYPE_STRING = 1
    }
}
