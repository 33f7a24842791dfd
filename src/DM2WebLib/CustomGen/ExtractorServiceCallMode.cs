namespace DM2WebLib.CustomGen
{
    /// <summary>The content extractor service's entry points; the name is the url path.</summary>
    public enum ExtractorServiceCallMode
    {
        home,
        PreviewHighlight
    }
}
