// Stand-in for the management server's administrator preferences.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAdminPref
    {
        public enum columns
        {
            isFilterCondition
        }

        public enum eFilterCondition
        {
            ViewIds,
            UserPrefsName,
            IsCustom,
            PREFERENCE_CATEGORY
        }

        public enum eDefaultFields
        {
            Name,
            ControlType,
            DataType,
            SystemDefaultValue,
            DefaultValueSystemList
        }

        public enum ePreferenceValue
        {
            ViewId,
            UserPrefName,
            UserPrefValue,
            CreatedUserId,
            ModifiedUserId,
            TimeModified,
            TimeCreated
        }
    }
}
