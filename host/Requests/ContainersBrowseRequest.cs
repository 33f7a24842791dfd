namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of BrowseManager.browseAkamaiLocation: the path under the package repository and the repository's id.</summary>
    public class ContainersBrowseRequest
    {
        public string browsePath;
        public int serverId;
    }
}
