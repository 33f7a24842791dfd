// Stand-in for the management server's panel column configuration.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmPanelColumnConfig
    {
        /// <summary>The columns configured for display in the site mode's result panel (panelColumn rows: mode, column).</summary>
        public List<string> getDynamicDisplayColumns(object siteMode)
        {
            return WebDbStore.Select("panelColumn", "mode", siteMode.ToString()).Select(c => WebDbStore.Str(c, "column")).ToList();
        }
    }
}
