/*
 * Holds five integer ids, each in a private field behind a plain get and set property with no
 * checks or links between them, so each is 0 until a caller assigns it and any int, including a
 * negative one, is accepted.
 */
namespace com.pelvevel.biz.search
{
    public class PreviewSecurityFields
    {
        private int commCellId;
        private int clientId;
        private int appTypeId;
        private int backupSetId;
        private int subClientId;

        public int AppTypeId
        {
            get { return appTypeId; }
            set { appTypeId = value; }
        }

        public int ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        public int SubClientId
        {
            get { return subClientId; }
            set { subClientId = value; }
        }

        public int CommCellId
        {
            get { return commCellId; }
            set { commCellId = value; }
        }

        public int BackupSetId
        {
            get { return backupSetId; }
            set { backupSetId = value; }
        }
    }
}
