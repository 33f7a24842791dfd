using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebDB;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Feeds the inventory's client data source with the rows of EDiscoveryGetAllClients, run with
    /// the parameters given (the caller id).
    /// </summary>
    public class EDiscoveryClientsDataProvider : global::com.pelvevel.biz.com.pelvevel.biz.sea.BaseDataProvider
    {
        public Dictionary<string, object> parameters;

        public EDiscoveryClientsDataProvider()
        {
        }

        public EDiscoveryClientsDataProvider(int datasourceId, Dictionary<string, object> parameters)
        {
            DataSourceId = datasourceId;
            this.parameters = parameters;
        }

        public override CvSqlDataReader executeSP(string dbConnectionString)
        {
            SqlConnection connection = new SqlConnection(dbConnectionString);
            try
            {
                SqlCommand command = new SqlCommand("EDiscoveryGetAllClients", connection) { CommandType = CommandType.StoredProcedure };
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        // A name without '@' gets it added by SqlClient.
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                }
                connection.Open();
                return new CvSqlDataReader(command.ExecuteReader(CommandBehavior.CloseConnection));
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
