namespace DM2ContentIndexingDataContract
{
    public class WebBrowseAdvanced
    {
        public string srcPath;
    }
}
