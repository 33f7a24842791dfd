/*
 * Pairs the user mailbox role table and config attribute with four shared tables;
 * JournalMailBoxRoleImpl names the same first three and swaps ContentStoreUserMailbox for
 * ContentStoreJournalMailbox.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of user mailboxes.
    public class ExchangeMailBoxRoleImpl : RoleBaseSchemaCreator
    {
        public ExchangeMailBoxRoleImpl() : base(typeof(ContentStoreUserMailboxAttributes), typeof(ContentStoreUserMbxConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreEmail", "ContentStoreUserMailbox" };
        }
    }
}
