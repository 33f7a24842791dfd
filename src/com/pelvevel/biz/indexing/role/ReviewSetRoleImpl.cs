/*
 * Passes the review-set schema and config attribute types to the base schema creator and names the
 * schema attribute groups that review-set collections use.
 */
using System.Collections.Generic;
using com.pelvevel.biz.indexing.schema;

namespace com.pelvevel.biz.indexing.role
{
    // Role of the collections of review sets, which hold files and mails.
    public class ReviewSetRoleImpl : RoleBaseSchemaCreator
    {
        public ReviewSetRoleImpl() : base(typeof(ContentStoreReviewSetAttributes), typeof(ContentStoreReviewSetConfigAttribute))
        {
        }

        protected override HashSet<string> GetSchemaAttribute()
        {
            // Lists the file, email, shared file-and-email and protected groups along with the
            // review-set group.
            return new HashSet<string>() { "ContentStoreFileEmailCommon", "ContentStoreProtected", "ContentStoreFile", "ContentStoreEmail", "ContentStoreReviewSet" };
        }
    }
}
