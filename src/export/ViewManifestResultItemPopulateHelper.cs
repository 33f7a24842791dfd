using System;
using System.Data;
using com.pelvevel.biz.container.core;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using XmlManagedMsg;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Builds the manifest item of an export row: a download item row carries the item XML in its
    /// resultItem column; review set rows and unreadable XML are built as review set items.
    /// </summary>
    public class ViewManifestResultItemPopulateHelper : ReviewSetResultItemPopulateHelper
    {
        public override GResultItem BuildResultItem(DataRow row)
        {
            string xml = Text(row, dmResultSet.Columns.resultItem.ToString());
            if (xml != null)
            {
                try
                {
                    GResultItem item = (GResultItem)XMLDecoder.ReadXml(xml, null, "DM2ContentIndexingDataContract", "IMWSDataContract");
                    if (item != null)
                    {
                        return item;
                    }
                }
                catch (Exception e)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("ViewManifestResultItemPopulateHelper:BuildResultItem", e);
                }
            }
            return base.BuildResultItem(row);
        }
    }
}
