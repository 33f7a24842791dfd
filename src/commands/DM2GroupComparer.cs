using System;
using System.Collections;
using System.Collections.Generic;

namespace com.pelvevel.biz.commands
{
    /// <summary>
    /// Puts selected groups ahead of unselected ones and orders groups with the same selection
    /// state by recordId, ascending.
    /// </summary>
    class DM2GroupComparer : IComparer<DM2ContentIndexingMsg.AdvanceSearchGroupData>
    {
        /// <summary>
        /// Compare the selected property
        /// true always comes up
        /// for same order compare the recordid
        /// </summary>
        /// <param name="group1"></param>
        /// <param name="group2"></param>
        /// <returns></returns>
        public int Compare(DM2ContentIndexingMsg.AdvanceSearchGroupData group1,
            DM2ContentIndexingMsg.AdvanceSearchGroupData group2)
        {
            // For example, (selected, 5), (unselected, 1) and (selected, 2) sort as 2, 5, then 1.
            return group1.isSelected == group2.isSelected ?
                group1.recordId.CompareTo(group2.recordId) :
                 !group1.isSelected ? 1 : -1;
        }
    }
}
