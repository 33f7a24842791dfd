// Stand-in for the management server's search views and handlers tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbSearchHandler
    {
        public enum SESearchViewStatusTypes
        {
            View,
            Search,
            Federated,
            Report,
            ManagedSearch,
            MultiHandlerSearch,
            DELETE,
            eNone
        }

        public enum ESESearchView
        {
            DataSourceId,
            DataSourceName,
            DataSourceType,
            SearchViewId,
            OwnerUserId,
            ModifiedByUser,
            Status,
            Attribute,
            SearchViewName,
            ViewInfo,
            CreatedOn,
            ModifiedOn,
            ReferenceId,
            OwnerType
        }
    }
}
