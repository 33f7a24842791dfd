using System;
using System.Data;
using DM2ContentIndexingDataContract;
using DM2WebDB;

namespace com.pelvevel.biz.container.core
{
    /// <summary>
    /// Builds a result item from a database row of a container or download item, for items the
    /// index cannot give. Columns the row lacks, or that are null, leave the field at its default.
    /// </summary>
    public class ResultItemPopulateHelper
    {
        public virtual GResultItem BuildResultItem(DataRow row)
        {
            GResultItem item = new GResultItem();
            item.documentId = Text(row, "documentID") ?? Text(row, dmResultSet.Columns.DocId.ToString());
            item.appType = (int)Number(row, dmResultSet.Columns.APP_TYPE.ToString(), dmResultSet.Columns.AppType.ToString());
            item.aFileId = Number(row, dmResultSet.Columns.AFILEID.ToString(), dmResultSet.Columns.AFileId.ToString());
            item.aFileOffset = Number(row, dmResultSet.Columns.AFILE_OFFSET.ToString(), dmResultSet.Columns.AFileOffset.ToString());
            item.commcellNo = (int)Number(row, dmResultSet.Columns.COMMCELL_ID.ToString(), dmResultSet.Columns.CommCellID.ToString());
            item.clientId = (int)Number(row, dmResultSet.Columns.ClientId.ToString());
            item.turboGuid = Text(row, dmResultSet.Columns.TURBO_GUID.ToString()) ?? Text(row, dmResultSet.Columns.TurboGuid.ToString());
            item.filePath = Text(row, dmResultSet.Columns.OREG_FILE_PATH.ToString()) ?? Text(row, dmResultSet.Columns.FilePath.ToString());
            return item;
        }

        /// <summary>The row's text in the column, or null when the column is missing, null or empty.</summary>
        protected static string Text(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row[column] == DBNull.Value)
            {
                return null;
            }
            string text = Convert.ToString(row[column]);
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>The number in the first of the columns that holds one, else 0.</summary>
        protected static long Number(DataRow row, params string[] columns)
        {
            foreach (string column in columns)
            {
                long number;
                if (long.TryParse(Text(row, column), out number))
                {
                    return number;
                }
            }
            return 0;
        }
    }
}
