using System.Linq;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Schema object, will contain name and type of schema objects
    /// </summary>
    public class ContentStoreUserMailboxAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreUserMailbox";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="schemaReq">Schema request object containing values received from UI</param>
        public ContentStoreUserMailboxAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        /// <summary>
        /// This type name identifies the user mailbox schema.
        /// </summary>
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Intentionally empty: user mailboxes add no fields beyond the base schema.
        /// </summary>
        protected override void PopulateSchema()
        {

        }
    }
}
