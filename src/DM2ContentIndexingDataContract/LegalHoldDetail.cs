/*
 * Legal hold details: backup set id, policy name, a retention string and errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class LegalHoldDetail
    {
        public int backupSetId;
        public List<Error> errList;
        public string policyName;
        public string retention;
    }
}
