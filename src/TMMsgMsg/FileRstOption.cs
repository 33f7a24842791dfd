/*
 * File restore options: source items and browse filters, both as strings.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class FileRstOption
    {
        public List<string> sourceItem, browseFilters;
    }
}
