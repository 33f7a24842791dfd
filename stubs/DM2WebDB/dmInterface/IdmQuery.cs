// Stand-in for the management server's saved-queries interface (implemented by dmQuery).
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmQuery
    {
        bool Insert();

        bool Delete();

        DataTable Select(string userGuid, string queryName, string queryId, dmQuery.DMQueryAttributes attribute);

        DataTable Select(string userGuid, string queryName, dmQuery.DMQueryAttributes attribute, string containerGuid);

        DataTable Select(string userGuid, dmQuery.DMQueryAttributes attribute, string containerGuid, int startIndex, int pageSize, string orderBy, ref int totalRows, string searchText);

        int getUserQueryCount(string userGuid);
    }
}
