namespace databrowseMsg
{
    public enum FacetIdentity
    {
    }
}
