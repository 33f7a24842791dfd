/*
 * Declares provider types and a contract that runs a stored procedure and processes reader rows.
 */
using DM2WebDB;
namespace com.pelvevel.biz.com.pelvevel.biz.sea
{
    public enum DataProviderTypeEnum
    {
        DownloadCenter,
        EdiscoveryClients,
        EdiscoveryUsers,
        Base,
        /// <summary>
        /// Agent aliases DownloadCenter, so both equal 0 and compare equal.
        /// </summary>
        Agent = DownloadCenter
    };
    public interface ISqlDataProvider
    {
        CvSqlDataReader executeSP(string dbConnectionString);
        void processDataRowFromReader(CvSqlDataReader cvSqlDataReader);
    }
}
