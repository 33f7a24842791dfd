/*
 * Holds the details of one user session: user name and GUID, session ID, client IP address and
 * CommCell number. Each property reads and writes its own field with no checks, and unset values
 * stay null, or 0 for CommCellNo.
 */
namespace com.pelvevel.biz.restore
{
	public class UserSession
    {
        private string userName;
        private string userGuid;
        private string sessionID;
        private string ipAddress;
        private int commCellNo;

		public string UserName
		{
			set { userName = value; }
			get { return userName; }
		}

        public string UserGuid
        {
            set { userGuid = value; }
            get { return userGuid; }
        }

        public string SessionID {
			set { sessionID = value; }
			get { return sessionID; }
		}

		public string IPAddress {
			set { ipAddress = value; }
			get { return ipAddress; }
		}

		public int CommCellNo {
			set { commCellNo = value; }
			get { return commCellNo; }
		}
	}
}
