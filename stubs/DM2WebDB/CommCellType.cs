// Stand-in for the management server's commcell kind (global param IsMspCommCell).
namespace DM2WebDB
{
    public static class CommCellType
    {
        public static bool IsMspCommCell
        {
            get { return new dmGlobalParam().GetGlobalParamAsBoolean("IsMspCommCell", false); }
        }
    }
}
