/*
 * Turns a review set row into a result item, preferring the item XML the row stores and falling
 * back to the base class's column reading, plus four review set columns, when that XML is absent
 * or unreadable.
 */
using System;
using System.Data;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using XmlManagedMsg;

namespace com.pelvevel.biz.container.core
{
    /// <summary>
    /// Builds a result item from a review set row: from the item XML the row stores (INFO) when it
    /// can be read, else from the row's columns.
    /// </summary>
    public class ReviewSetResultItemPopulateHelper : ResultItemPopulateHelper
    {
        public override GResultItem BuildResultItem(DataRow row)
        {
            GResultItem item = null;
            // INFO is tried before CompleteData; Text gives null for a missing, null or empty
            // column, so ?? moves on to the next.
            string xml = Text(row, dmResultSet.Columns.INFO.ToString()) ?? Text(row, dmResultSet.Columns.CompleteData.ToString());
            if (xml != null)
            {
                try
                {
                    // A decode failure is logged and leaves item null, so the column fallback
                    // below still runs.
                    item = (GResultItem)XMLDecoder.ReadXml(xml, null, "DM2ContentIndexingDataContract", "IMWSDataContract");
                }
                catch (Exception e)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("ReviewSetResultItemPopulateHelper:BuildResultItem", e);
                }
            }
            // Reached when no XML was stored, it failed to decode or it decoded to null.
            if (item == null)
            {
                item = base.BuildResultItem(row);
                item.aFileLength = Number(row, dmResultSet.Columns.AFileLength.ToString());
                item.sizeKB = Number(row, dmResultSet.Columns.SizeKb.ToString());
                item.jobId = Number(row, dmResultSet.Columns.JobId.ToString());
                item.folderPath = Text(row, dmResultSet.Columns.FolderPath.ToString());
            }
            // On both paths a non-blank ID (else ResultItemID) overrides the item's id; a blank
            // one keeps what the XML or defaults gave.
            string resultItemId = Text(row, dmResultSet.Columns.ID.ToString()) ?? Text(row, dmResultSet.Columns.ResultItemID.ToString());
            if (!string.IsNullOrWhiteSpace(resultItemId))
            {
                item.ResultItemID = resultItemId;
            }
            return item;
        }
    }
}
