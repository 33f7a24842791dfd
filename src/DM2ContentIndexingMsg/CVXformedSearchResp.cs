namespace DM2ContentIndexingMsg
{
    public class CVXformedSearchResp
    {
        public CVOrderingStyle appliedOrdering;
        public string engineID;
        public string facets;
        public string ID;
    }
}
