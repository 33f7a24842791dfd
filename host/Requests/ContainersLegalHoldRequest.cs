namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the LegalHoldImpl lookups: a hold's id or name, or a backup set id.</summary>
    public class ContainersLegalHoldRequest
    {
        public string LHId;
        public string name;
        public int backupSetID;
    }
}
