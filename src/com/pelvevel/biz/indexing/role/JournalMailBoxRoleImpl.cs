/*
 * Pairs the journal mailbox role table and config attribute with four shared tables; three of them
 * are the same as ExchangeMailBoxRoleImpl's, so both mailbox schemas contain those tables' fields.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of journal and PST mailboxes.
    public class JournalMailBoxRoleImpl : RoleBaseSchemaCreator
    {
        public JournalMailBoxRoleImpl() : base(typeof(ContentStoreJournalMailboxAttributes), typeof(ContentStoreJournalMbxConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreEmail", "ContentStoreJournalMailbox" };
        }
    }
}
