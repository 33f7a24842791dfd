namespace AppMsg
{
    /// <summary>
    /// Enum with no named members; any value it holds is only a number, default 0.
    /// </summary>
    public enum CCAccountType
    {
    }
}
