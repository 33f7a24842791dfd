namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A streaming expression: a decorator with its parameters around the streams added to it.
    /// </summary>
    public interface IStreamLayer
    {
        IStreamLayer BuildStream(string name, object value);
        IStreamLayer AddStream(IStreamLayer stream);
        string ToExpression();
        CVStream ExecuteStream();
    }
}
