namespace IdaMsg
{
    public class FileFilters
    {
        public string includeDocTypes;
    }
}
