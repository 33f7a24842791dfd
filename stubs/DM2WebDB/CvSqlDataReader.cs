// Stand-in for the management server's database reader: a data reader over the rows the database stand-in answers (sea/dbSql.cs).
using System;
using System.Data.Common;

namespace DM2WebDB
{
    public class CvSqlDataReader : IDisposable
    {
        public CvSqlDataReader(DbDataReader reader)
        {
            Reader = reader;
        }

        public DbDataReader Reader { get; private set; }

        public void Dispose()
        {
            Reader?.Dispose();
            Reader = null;
        }
    }
}
